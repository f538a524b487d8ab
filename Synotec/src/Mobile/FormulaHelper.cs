/*
 * Builds the formula evaluation context for a mobile form entry and models the answers that
 * formulas read. The constructor fills in provider and user values straight away. InitContext
 * later binds an entry and adds entry-level values, so it must run before the base class reads
 * FormAnswers. Values go into two stores: EvalCtxt.BuiltInValues holds strings captured
 * immediately under lower-case keys, while BuiltIns holds delegates under enum names that are read
 * only when invoked. FormAnswer adds location, image and map helpers over an answer's Value and
 * Type.
 */
using System;
using System.Collections.Generic;
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.Utils;
using NRosa.Core.Model.Condition;
using ServiceStack.Text;

namespace Synotec.Mobile
{
    public class FormulaHelper : FormulaHelperBase<FormAnswer>
    {
        public FormulaHelper()
        {
            // EvalCtxt has to exist before the two Init methods run, since both write into its
            // BuiltInValues.
            this.EvalCtxt = new EvaluationContext();
            InitProviderContext();
            InitUserContext();
        }

        /// <summary>
        /// Reads Entry.Answers on each access, so it fails until InitContext has set Entry.
        /// </summary>
        protected override List<FormAnswer> FormAnswers
        {
            get { return Entry.Answers; }
        }

        protected override IDateTimeFormatter DateTimeFormatter
        {
            get { return new DateTimeFormatter(); }
        }

        /// <summary>
        /// Returns this so the call can be chained after construction. The delegates read the Entry
        /// property when they are invoked, not when they are added, so they reflect whichever entry
        /// is current at that time.
        /// </summary>
        public FormulaHelper InitContext(FormEntry entry)
        {
            Entry = entry;
            this.EvalCtxt.BuiltInValues["FILEURLROOT"] = "file://" + entry.DataDirectory + "/";

            // "N" gives the 32 hex digits without hyphens; the FULL variants use the default
            // hyphenated form.
            BuiltIns.Add(FormEntryBuiltIn.ENTRYGUID.ToString(), () => Entry.Id.ToString("N"));
            BuiltIns.Add(FormEntryBuiltIn.ENTRYGUIDFULL.ToString(), () => Entry.Id.ToString());
            BuiltIns.Add(FormEntryBuiltIn.COMPLETELAT.ToString(), () => Entry.Latitude);
            BuiltIns.Add(FormEntryBuiltIn.COMPLETELON.ToString(), () => Entry.Longitude);
            BuiltIns.Add(FormEntryBuiltIn.COMPLETEMAP.ToString(), () => string.Format("{0} {1}", Entry.Latitude, Entry.Longitude));
            BuiltIns.Add(FormEntryBuiltIn.COMPLETETIME.ToString(), () => Entry.CompleteTime);
            BuiltIns.Add(FormEntryBuiltIn.COMPLETETIMEUTC.ToString(), () => Entry.CompleteTime);
            BuiltIns.Add(FormEntryBuiltIn.STARTTIME.ToString(), () => Entry.StartTime);
            BuiltIns.Add(FormEntryBuiltIn.STARTTIMEUTC.ToString(), () => Entry.StartTime);
            BuiltIns.Add(FormScreenBuiltIn.FORMGUID.ToString(), () => Entry.FormId.ToString("N"));
            BuiltIns.Add(FormScreenBuiltIn.FORMGUIDFULL.ToString(), () => Entry.FormId.ToString());
       
            return this;
        }

        FormEntry Entry { get; set; }
    
        void InitProviderContext()
        {
            // The delegates below capture this provider object. Replacing AppConfig.Provider later
            // does not change what they return, but changes to this same object do show.
            var provider = AppConfig.Provider;
            this.EvalCtxt.BuiltInValues["orgname"] = provider.Name;
            this.EvalCtxt.BuiltInValues["orgid"] = provider.Id.ToString();

            if (provider.MetaData != null)
            {
                // Keys are prefixed and lower-cased, e.g. the metadata key "Region" becomes
                // "orgmeta-region"; a later item with the same lower-cased key overwrites an
                // earlier one.
                foreach (var md in provider.MetaData)
                    this.EvalCtxt.BuiltInValues[("orgmeta-" + md.Key).ToLower()] = md.Val;
            }

            BuiltIns.Add(ProviderBuiltIn.ORGNAME.ToString(), () => provider.Name);  
            BuiltIns.Add(ProviderBuiltIn.ORGID.ToString(), () => provider.Id);  

            // The letterhead takes precedence over the logo; with neither, ORGLETTERHEAD is not
            // added at all.
            if (provider.HasLetterhead)
            {
                BuiltIns.Add(ProviderBuiltIn.ORGLETTERHEAD.ToString(), 
                    () => "file://" + provider.LetterheadPath);
            }
            else if (provider.HasLogo)
            {
                BuiltIns.Add(ProviderBuiltIn.ORGLETTERHEAD.ToString(), 
                    () => "file://" + provider.LogoPath); 
            }
        }

        void InitUserContext()
        {
            // As with the provider, the delegates keep this user object rather than re-reading
            // AppConfig.User.
            var user = AppConfig.User;
            this.EvalCtxt.BuiltInValues["userexternalid"] = user.UserExternalIdPlain;
            this.EvalCtxt.BuiltInValues["useremail"] = user.EmailAddress;
            this.EvalCtxt.BuiltInValues["userfirstname"] = user.FirstName;
            this.EvalCtxt.BuiltInValues["userlastname"] = user.LastName;
            this.EvalCtxt.BuiltInValues["deviceid"] = user.DeviceIdPlain.ToString("N");
            this.EvalCtxt.BuiltInValues["userid"] = user.Id.ToString();
            BuiltIns.Add(UserBuiltIn.USERFIRSTNAME.ToString(), () => user.FirstName);
            BuiltIns.Add(UserBuiltIn.USERLASTNAME.ToString(), () => user.LastName);
            BuiltIns.Add(UserBuiltIn.USEREMAIL.ToString(), () => user.EmailAddress);
            BuiltIns.Add(UserBuiltIn.USEREXTERNALID.ToString(), () => user.UserExternalIdPlain);
            BuiltIns.Add(UserBuiltIn.DEVICEID.ToString(), () => user.DeviceIdPlain.ToString("N"));
            BuiltIns.Add(UserBuiltIn.USERID.ToString(), () => user.Id.ToString());

            if (user.MetaData != null)
            {
                // Stored as "usermeta-" plus the lower-cased key, in the same way as the provider
                // metadata.
                foreach (var md in user.MetaData)
                    this.EvalCtxt.BuiltInValues[("usermeta-" + md.Key).ToLower()] = md.Val;
            }
        }
    }

    public class FormAnswer : FormAnswerBase<FormAnswer>
    {
        public string QuestionText { get; set; }

        public string RawValue { get; set; }

        /// <summary>
        /// Null for any answer that isn't an image; otherwise the media file name derived from
        /// Value.
        /// </summary>
        public string GetImageFileName()
        {
            return this.Type != FormElementType.Image
               ? null : SharedUtils.GetMediaFileName(this.Value);
        }

        /// <summary>
        /// A GeoPoint answer parses its own Value, and an image answer parses the location taken
        /// from its media value. Any other type, or a value that doesn't parse, yields 0.
        /// </summary>
        public double GetLatitude()
        {
            if (this.Type == FormElementType.GeoPoint)
                return this.Value.ToGeoPosition()?.Latitude ?? 0;

            return this.Type == FormElementType.Image
                ? SharedUtils.GetMediaGeo(this.Value).ToGeoPosition()?.Latitude ?? 0 : 0;
        }

        public double GetLongitude()
        {
            if (this.Type == FormElementType.GeoPoint)
                return this.Value.ToGeoPosition()?.Longitude ?? 0;

            return this.Type == FormElementType.Image
               ? SharedUtils.GetMediaGeo(this.Value).ToGeoPosition()?.Longitude ?? 0 : 0;
        }

        public Uri GetStaticMapImageUri()
        {
            return new Uri(GetStaticMapImageUrl());
        }

        /// <summary>
        /// double.ToString follows the current culture, so a latitude printed as "51,5" becomes
        /// "51.5" in the query string. A fresh access key is made on every call.
        /// </summary>
        public string GetStaticMapImageUrl()
        {
            var key = ServiceAccess.MakeAccessKey(AppConfig.Provider.Id);

            return "{0}staticmap?AccessKey={1}&Latitude={2}&Longitude={3}".FormatWith(AppConfig.Settings.ApiServiceUrl, key,
                this.GetLatitude().ToString().Replace(",", "."), this.GetLongitude().ToString().Replace(",", "."));
        }

        /// <summary>
        /// An image with no stored location returns an empty string before any parsing; a value
        /// that doesn't parse also gives an empty string.
        /// </summary>
        public string GetGPSDisplay()
        {
            var raw = this.Value;

            if (this.Type == FormElementType.Image)
            {
                raw = SharedUtils.GetMediaGeo(this.Value);

                if (string.IsNullOrEmpty(raw))
                    return string.Empty;
            }

            var latLng = raw.ToGeoPosition();

            return latLng == null ? string.Empty
                : latLng.GetDisplayText(AppConfig.DeviceInfo.IsWide, AppConfig.Provider.MeasurementType);
        }
    }
}
