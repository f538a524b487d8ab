/*
 * Sends a REST request described by a question's "restRequest" JSON attribute and stores the
 * result as "status|body" in the answer. RefreshWidget calls TryExecuteRequest on a HintText
 * change. TryExecuteRequest checks the condition for OnCondition events and queues SendRequest on
 * the thread pool. SendRequest evaluates the URL, body, headers and form data against the form. It
 * skips a request identical to the last one, then sends it through ServiceStack's URL helpers.
 * RequestFilter adds the headers and timeout, and ResponseFilter records the status. Results and
 * errors are saved on the UI thread. The _isExecuting flag stops overlapping requests and is
 * cleared when SendRequest finishes.
 */
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
    public class RestWidgetVM : QuestionWidgetVM
    {
        /// <summary>
        /// Timeout in milliseconds applied to every request by RequestFilter.
        /// </summary>
        const int REQ_TIMEOUT = 10000;
        string _answerText;

        /// <summary>
        /// When the attribute is missing, an empty ScreenDesignRESTRequest is used as the default.
        /// </summary>
        protected ScreenDesignRESTRequest RestRequest { get; set; }
        /*
		 * When to send a request
		 */
        public ScreenDesignEvent Event => Model.FormElement.GetAttributeValueEnum("restEvent", ScreenDesignEvent.OnLoad);

        /*
         * For onCondition this is a ;separated list of formulas:value pairs.  When the formula evaluates to true a request is sent
         */
        public string RequestCondition => Model.FormElement.GetAttributeValue("formulaValue") ?? string.Empty;

        /// <summary>
        /// The widget shows no question or help text.
        /// </summary>
        public override bool QuestionText_Visible => false;
        public override bool HelpText_Visible => false;

        public RestWidgetVM(FormEntryPrompt model, FormVM parent)
            : base(model, parent)
        {
            this._answerText = Model.AnswerText;
            this.IsReadOnly = Model.IsReadOnlyIgnoreForce;
            this.RestRequest = Model.FormElement.FromJsonAttribute("restRequest", new ScreenDesignRESTRequest());
        }

        /// <summary>
        /// Combines the status code and body, for example 404 and "Not found" into "404|Not found".
        /// A null code becomes 0 and a null body becomes empty, so a failure with neither gives
        /// "0|". The save runs with IgnoreDataChange set.
        /// </summary>
        private void SetAnswer(string result, HttpStatusCode? code = null)
        {
            var codeVal = code ?? default(HttpStatusCode);
            var bodyVal = result ?? string.Empty;

            _answerText = $"{(int)codeVal}|{bodyVal}";

            IgnoreDataChange = true;
            ParentVM?.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true, false);
            IgnoreDataChange = false;
        }

        /// <summary>
        /// Relies on _lastHeaders being rebuilt by SendRequest before the HTTP call.
        /// </summary>
        private void RequestFilter(HttpWebRequest request)
        {
            request.Timeout = REQ_TIMEOUT;
            request.SetRequestHeaders(_lastHeaders);
        }

        /// <summary>
        /// The status is stored here and read later by HandleResponse, since the helpers return
        /// only the body.
        /// </summary>
        private void ResponseFilter(HttpWebResponse response)
        {
            _lastCode = response.StatusCode;
        }

        /// <summary>
        /// _lastUrl and _lastBody hold the last evaluated request, so an unchanged one is not sent
        /// again.
        /// </summary>
        string _lastUrl;

        string _lastBody;

        HttpStatusCode _lastCode;

        /// <summary>
        /// Set before the work item is queued and cleared in SendRequest's finally block.
        /// </summary>
        bool _isExecuting;

        List<KeyValue> _lastHeaders;

        /// <summary>
        /// Returns at once while a request is running. Only OnCondition events evaluate
        /// RequestCondition; every other event sends unconditionally. If the check or queuing
        /// throws, an alert is shown and the flag is cleared.
        /// </summary>
        public void TryExecuteRequest()
        {
            if (RestRequest == null || Model == null || _isExecuting) return;

            try
            {
                if (Event == ScreenDesignEvent.OnCondition && !Model.EvalFormulaBool(RequestCondition))
                    return;

                _isExecuting = true;
                ThreadPool.QueueUserWorkItem(_ => SendRequest());
            }
            catch (Exception ex)
            {
                ParentVM?.SetAlert(ex.Message.StripSynotecMentions(), true);
                _isExecuting = false;
            }
        }

        private void SendRequest()
        {
            try
            {
                var url = Model.EvalText(RestRequest.Url);
                var body = Model.EvalText(RestRequest.Body);
                // Fix infinite loop for Auto Number rest input, user could delete URL or record which will make URL invalid.
                const string ANregexExpression = @".+\/api\/mobile\/v2\/formentry\/autonumber.+";
                // Autonumber URLs are skipped once the stored answer starts with status 200. For
                // example, "200|..." returns early, while "500|..." or an empty answer sends
                // again. The numeric prefix parses straight to the matching HttpStatusCode. The
                // finally block still clears the busy state and the flag.
                Regex ANregex = new(ANregexExpression);
                if (ANregex.IsMatch(url))
                {
                    if (_answerText.HasValue())
                    {
                        if (Enum.TryParse(_answerText.Split("|")[0], out HttpStatusCode AN_Rest_Submit) && AN_Rest_Submit == HttpStatusCode.OK)
                        {
                            return;
                        }
                    }
                }

                // JSON bodies are escaped before the duplicate check, so _lastBody holds the
                // escaped form.
                var isJson = RestRequest.Format.IsJson();

                if (isJson)
                {
                    body = body.EscapeJson();
                }

                //Same.. do not resend since it does not apply to user input
                if (url.FastEqualsIgnoreCase(_lastUrl) && body.FastEqualsIgnoreCase(_lastBody))
                    return;

                // The unchanged-request check above compares case-insensitively against these two
                // values.
                _lastUrl = url;
                _lastBody = body;

                // Header values are evaluated anew on each send, so they track current form data.
                _lastHeaders = new List<KeyValue>();
                if (RestRequest.Headers?.Count > 0)
                {
                    foreach (var header in RestRequest.Headers)
                    {
                        _lastHeaders.Add(new KeyValue(header.Key, Model.EvalText(header.Val)));
                    }
                }

                // Falls back to the generic receiving message when the dialog text is blank.
                var msg = RestRequest.DialogMessage.GetDefaultText();
                if (string.IsNullOrWhiteSpace(msg))
                    msg = AppStrings.Current.ReceivingData;

                ParentVM?.SetBusy(true, msg);

                // URL-encoded requests send the evaluated FormData pairs rather than the body.
                // Only POST and PUT are allowed; any other verb shows an alert and saves nothing.
                if (RestRequest.Format == RESTFormat.UrlEncoded)
                {
                    NameValueCollection data = new NameValueCollection();
                    if (RestRequest.FormData.HasValues())
                    {
                        foreach (var fd in RestRequest.FormData)
                        {
                            data.Add(fd.Key, Model.EvalText(fd.Val));
                        }
                    }

                    switch (RestRequest.Verb)
                    {
                        case "POST":
                            HandleResponse(
                                _lastUrl.PostToUrl(data.ToFormUrlEncoded(), responseFilter: ResponseFilter,
                                    requestFilter: RequestFilter));
                            return;
                        case "PUT":
                            HandleResponse(
                                _lastUrl.PutToUrl(data.ToFormUrlEncoded(), responseFilter: ResponseFilter,
                                    requestFilter: RequestFilter));
                            return;
                        default:
                            ParentVM?.Context.InvokeOnUiThread(() =>
                                ParentVM.SetAlert("Only POST and PUT verbs are supported for URL Encoded requests", true));
                            break;
                    }

                    return;
                }
                // GET and DELETE send no body. A verb not listed here sends nothing and saves no
                // answer.
                switch (RestRequest.Verb)
                {
                    case "POST":

                        HandleResponse(isJson
                            ? _lastUrl.PostJsonToUrl(_lastBody, responseFilter: ResponseFilter,
                                requestFilter: RequestFilter)
                            : _lastUrl.PostXmlToUrl(_lastBody, responseFilter: ResponseFilter,
                                requestFilter: RequestFilter));

                        break;
                    case "PUT":
                        HandleResponse(isJson
                            ? _lastUrl.PutJsonToUrl(_lastBody, responseFilter: ResponseFilter,
                                requestFilter: RequestFilter)
                            : _lastUrl.PutXmlToUrl(_lastBody, responseFilter: ResponseFilter,
                                requestFilter: RequestFilter));
                        break;
                    case "GET":
                        HandleResponse(isJson
                            ? _lastUrl.GetJsonFromUrl(responseFilter: ResponseFilter, requestFilter: RequestFilter)
                            : _lastUrl.GetXmlFromUrl(responseFilter: ResponseFilter, requestFilter: RequestFilter));
                        break;
                    case "DELETE":
                        HandleResponse(_lastUrl.DeleteFromUrl(responseFilter: ResponseFilter,
                            requestFilter: RequestFilter));
                        break;
                }
            }
            catch (Exception ex)
            {
                // On failure, the response body and status carried by the exception are saved as
                // the answer. Model is checked again inside the callback, which runs later on the
                // UI thread.
                if (Model == null)
                    return;

                ParentVM?.Context.InvokeOnUiThread(() =>
                {
                    if (Model == null)
                        return;

                    ParentVM.SetAlert(ex.Message.StripSynotecMentions(), true);
                    SetAnswer(ex.GetResponseBody(), ex.GetStatus());
                });
            }
            finally
            {
                // Runs on every exit, including the early returns, so the busy indicator and the
                // flag are always reset.
                ParentVM?.SetBusy(false);
                _isExecuting = false;
            }
        }

        /// <summary>
        /// Bodies over 40000 characters raise an alert and are not saved. Otherwise the body is
        /// stored with the status that ResponseFilter captured.
        /// </summary>
        private void HandleResponse(string responseBody)
        {
            if (Model == null)
                return;

            ParentVM?.Context.InvokeOnUiThread(() =>
            {
                if (Model == null)
                    return;

                if (responseBody?.Length > 40000)
                {
                    ParentVM.SetAlert(AppStrings.Current.RestMaxLengthError.FormatWith(Model.DataName), true);
                    return;
                }

                SetAnswer(responseBody, _lastCode);
            });
        }

        /// <summary>
        /// A HintText change triggers the request instead of a normal refresh.
        /// </summary>
        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            if (changeFlag == FormElementStateChange.HintText)
            {
                TryExecuteRequest();
                return;
            }

            base.RefreshWidget(changeFlag);
        }

        public override void ClearAnswer()
        {
            _answerText = null;
            base.ClearAnswer();
        }

        public override IAnswerData GetAnswer()
        {
            if (!string.IsNullOrEmpty(_answerText))
                return new StringData(_answerText);

            return null;
        }
    }
}
