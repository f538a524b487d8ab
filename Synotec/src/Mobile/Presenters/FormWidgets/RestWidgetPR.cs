/*
 * Runs a configured REST call for a hidden question and stores the outcome as the answer. The
 * request definition comes from the element's restRequest JSON attribute. TryExecuteRequest checks
 * the trigger condition and schedules the work on the parent's background worker. There the URL,
 * body, headers and form fields are evaluated against the form and sent with ServiceStack's URL
 * helpers. RequestFilter and ResponseFilter hook each exchange to add the timeout and headers and
 * to capture the status code, which HandleResponse combines with the body in SetAnswer. A HintText
 * refresh re-triggers the request.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using NRosa.Formmanager.View;
using ServiceStack;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    /// <summary>
    /// Concrete view type for the presenter; it adds nothing to FormVWidget.
    /// </summary>
    public class RestVWidget : FormVWidget
    {
        public RestVWidget() : base()
        {
        }
    }

    public class RestWidgetPR : FormWidgetPresenter<RestVWidget>
    {
        protected ScreenDesignRESTRequest RestRequest { get; set; }
        protected String RequestCondition
        {
            // Evaluated only when Event is OnCondition; a missing attribute gives an empty
            // formula.
            get { return Model.FormElement.GetAttributeValue("formulaValue") ?? String.Empty; }
        }

        public ScreenDesignEvent Event
        {
            // Defaults to OnLoad when restEvent is absent.
            get { return Model.FormElement.GetAttributeValueEnum("restEvent", ScreenDesignEvent.OnLoad); }
        }
        
        /// <summary>
        /// A 10 second HTTP timeout applied in RequestFilter, and a 40000 character cap on response
        /// bodies checked in HandleResponse.
        /// </summary>
        private const int REQ_TIMEOUT_MS = 10000;
        private const int MAX_RESP_LENGTH = 40000;
        private String _answerText;
        /// <summary>
        /// URL and escaped body of the last attempted request, compared with the next one to skip
        /// identical repeats.
        /// </summary>
        private String _lastUrl;
        private String _lastBody;
        /// <summary>
        /// Written by ResponseFilter during an exchange and read by HandleResponse once the body
        /// returns.
        /// </summary>
        private HttpStatusCode _lastCode;
        /// <summary>
        /// Prevents overlapping requests; set before scheduling and cleared when the background
        /// work ends or scheduling fails.
        /// </summary>
        private bool _isExecuting;
        /// <summary>
        /// Headers evaluated for the current request and applied by RequestFilter.
        /// </summary>
        private List<KeyValue> _lastHeaders;

        public RestWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
        {
            _answerText = model.AnswerText;
            // Falls back to an empty request definition when the attribute gives none.
            RestRequest = Model.FormElement.FromJsonAttribute("restRequest", new ScreenDesignRESTRequest());
        }
        
        private void SetAnswer(String answer, HttpStatusCode? code = null)
        {
            if (Model == null) return;
            // Stored as the numeric status then the body, e.g. 200 and "{}" give "200|{}"; a
            // missing code is stored as 0.
            _answerText = $"{(int)(code ?? default(HttpStatusCode))}|{answer ?? String.Empty}";
            IgnoreDataChange = true;
            Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
            IgnoreDataChange = false;
        }

        private void RequestFilter(HttpWebRequest request)
        {
            request.Timeout = REQ_TIMEOUT_MS;
            if (_lastHeaders?.Count > 0)
            {
                // Headers are added only when the current run evaluated some; _lastHeaders is
                // reset before each request, so headers do not carry over between runs.
                request.SetRequestHeaders(_lastHeaders);
            }
        }

        private void ResponseFilter(HttpWebResponse response)
        {
            _lastCode = response.StatusCode;
        }

        private void HandleResponse(String responseBody)
        {
            if (Model == null) return;
            // An over-long body, for example 50000 characters, raises an alert with the cap shown
            // with group separators and leaves the stored answer unchanged.
            if (responseBody?.Length > MAX_RESP_LENGTH)
            {
                Parent.ShowAlert(AppStrings.Current.RestMaxLengthError.FormatWith(Model.DataName, MAX_RESP_LENGTH.ToString("N0")));
                return;
            }
            SetAnswer(responseBody, _lastCode);
        }


        // called by impl presenter when the condition is fulfilled, or the text displayed if on first draw..
        public void TryExecuteRequest()
        {
            if (RestRequest == null || Model == null || _isExecuting)
            {
                return;
            }

            try
            {
                // With an OnCondition event the request goes ahead only when the condition formula
                // is true; other events skip this check.
                if (Event == ScreenDesignEvent.OnCondition && !Model.EvalFormulaBool(RequestCondition))
                {
                    return;
                }

                _isExecuting = true;
                // Everything below runs on the background worker, so the evaluations and HTTP
                // calls do not block the caller; the finally block releases _isExecuting.
                Parent.BgWorker.Schedule(() =>
                {
                    try
                    {
                        String url = Model.EvalText(RestRequest.Url, null, false);
                        String postBody = Model.EvalText(RestRequest.Body, null, false);

                        // ignore if a silent autonumber widget and we have already processed once, and last returned recognised http status code and a valid number..
                        bool isExisting = Parent?.IsExistingEntry ?? false;

                        // Autonumber calls are not repeated for an existing entry whose stored
                        // answer already carries status 200, such as 200|17; the text before the
                        // first bar is parsed as the status.
                        if (new Regex(".+\\/api\\/mobile\\/v2\\/formentry\\/autonumber.+").IsMatch(url) && _answerText.HasValue() &&
                            isExisting && Enum.TryParse(_answerText.Split('|')[0], out HttpStatusCode code) && (int)code == 200)
                        {
                            return;
                        }

                        bool isJson = SharedUtils.IsJson(RestRequest.Format);

                        // escape the posted body if Json..
                        if (isJson)
                        {
                            // Escaping happens before the duplicate check, so _lastBody holds the
                            // escaped form, which is also what gets sent.
                            postBody = SharedUtils.EscapeJson(postBody);
                        }

                        // ignore re-request if url and body are the same..
                        if (SharedUtils.FastEqualsIgnoreCase(url, _lastUrl) && SharedUtils.FastEqualsIgnoreCase(postBody, _lastBody))
                        {
                            // _lastUrl and _lastBody are recorded before sending, so a request
                            // that fails is not retried until the URL or body changes.
                            return;
                        }
                        _lastUrl = url;
                        _lastBody = postBody;

                        // are there any headers to include..
                        _lastHeaders = null;
                        if (RestRequest.Headers?.Count > 0)
                        {
                            // Header values are formula text evaluated against the current form.
                            _lastHeaders = RestRequest.Headers.Select(h => new KeyValue(h.Key, Model.EvalText(h.Val, null, false))).ToList();
                        }

                        // The dialog message falls back to the generic receiving-data text.
                        String busyText = RestRequest.DialogMessage.GetDefaultText();
                        if (!busyText.HasValue())
                        {
                            busyText = VirtualUI.T.ReceivingData;
                        }
                        Parent?.SetBusy(true, busyText);

                        // URL-encoded requests build their fields from FormData and support only
                        // POST and PUT; the return keeps them out of the JSON and XML switch
                        // below.
                        if (RestRequest.Format == RESTFormat.UrlEncoded)
                        {
                            NameValueCollection formData = new NameValueCollection();
                            if (RestRequest.FormData.HasValues())
                            {
                                foreach (KeyValue kv in RestRequest.FormData)
                                {
                                    formData.Add(kv.Key, Model.EvalText(kv.Val, null, false));
                                }
                            }

                            switch (RestRequest.Verb)
                            {
                                case "POST":
                                    HandleResponse(_lastUrl.PostToUrl(formData.ToFormUrlEncoded(), "*/*", RequestFilter, ResponseFilter));
                                    break;
                                case "PUT":
                                    HandleResponse(_lastUrl.PutToUrl(formData.ToFormUrlEncoded(), "*/*", RequestFilter, ResponseFilter));
                                    break;
                                default:
                                    Parent?.ShowAlert("Only POST and PUT verbs are supported for URL Encoded requests");
                                    break;
                            }
                            return;
                        }

                        // make the query..
                        switch (RestRequest.Verb)
                        {
                            // JSON or XML is chosen by the request format; a verb not listed here,
                            // such as PATCH, sends nothing, and the finally block only clears the
                            // busy state.
                            case "POST":
                                HandleResponse(isJson ?
                                    _lastUrl.PostJsonToUrl(_lastBody, RequestFilter, ResponseFilter) : _lastUrl.PostXmlToUrl(_lastBody, RequestFilter, ResponseFilter));
                                break;
                            case "PUT":
                                HandleResponse(isJson ?
                                    _lastUrl.PutJsonToUrl(_lastBody, RequestFilter, ResponseFilter) : _lastUrl.PutXmlToUrl(_lastBody, RequestFilter, ResponseFilter));
                                break;
                            case "GET":
                                HandleResponse(isJson ?
                                    _lastUrl.GetJsonFromUrl(RequestFilter, ResponseFilter) : _lastUrl.GetXmlFromUrl(RequestFilter, ResponseFilter));
                                break;
                            case "DELETE":
                                // DELETE sends no body and accepts any content type.
                                HandleResponse(_lastUrl.DeleteFromUrl("*/*", RequestFilter, ResponseFilter));
                                break;
                        }
                    }

                    catch (Exception e)
                    {
                        // The error is shown, and the response body and status the exception
                        // carries are stored as the answer, so failures also reach the form.
                        if (Model == null) return;

                        Parent.ShowAlert(e.Message.StripSynotecMentions());
                        SetAnswer(e.GetResponseBody(), e.GetStatus());
                    }

                    finally
                    {
                        _isExecuting = false;
                        Parent?.SetBusy(false);
                    }
                });
            }
            catch (Exception ex)
            {
                // Reached when evaluating the condition or scheduling the work throws, so the
                // guard flag is released here.
                _isExecuting = false;
                Parent?.ShowAlert(ex.Message.StripSynotecMentions());
            }
        }

        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            // A HintText change re-runs the request instead of redrawing the hint.
            if (changeFlag == FormElementStateChange.HintText)
            {
                TryExecuteRequest();
            }
            else
            {
                base.RefreshWidget(changeFlag);
            }
        }

        public override IAnswerData GetAnswer()
        {
            // Whitespace-only text counts as no answer; text set by SetAnswer always has a status
            // prefix and so is never blank.
            return !String.IsNullOrWhiteSpace(_answerText) ? new StringData(_answerText) : null;
        }

        public override void ClearAnswer()
        {
            _answerText = null;
            // Goes through HandleAnswerChanged so the null answer is saved and the view redrawn.
            HandleAnswerChanged();
        }

        protected override void InitialiseView()
        {
            base.InitialiseView();
            VView.VisibleFn = null; // not strictly needed, but supresses logging error..
            // The widget is never shown; it only runs the request and holds the answer.
            VView.Visible = false;
        }
    }
}
