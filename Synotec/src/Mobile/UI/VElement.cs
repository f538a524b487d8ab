/*
 * Base for virtual UI elements that mirror native Android views, handling two concerns: pushing
 * property values to the native side, and recording UI events and property state when
 * AppConfig.Recorder is set. UpdatePath walks the tree of VElement-valued properties assigning
 * each a UIPath, which RecordUIEvent and RecordState then use to identify the element. UpdateUI
 * re-applies function-backed properties on every call but sends the remaining properties through
 * QueueNativeSet only once, until Detach clears that flag. Native work is skipped while unattached
 * or detaching and otherwise requires the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.Utils;
using SkiaSharp.Views.Android;
using Color = Android.Graphics.Color;
using Object = Java.Lang.Object;

namespace Synotec.Mobile.UI
{
    public abstract class VElement : VirtualUI
    {
        /// <summary>
        /// Sentinel passed as the parameter when an event has no argument; when it matches, no
        /// ActionParameters are attached to the record.
        /// </summary>
        protected const string NO_PARAM = "No Parameter";

        /// <summary>
        /// Set once UpdateUI has pushed every property; Detach resets it so the next attach pushes
        /// them all again.
        /// </summary>
        protected bool _hasAttachedAllProps = false;

        public string Name { get; set; }
        [IgnoreState]
        public UIPath UIPath { get; set; }

        /// <summary>
        /// eventName defaults to the calling member's name, so the caller's own name becomes the
        /// recorded action.
        /// </summary>
        protected void RecordUIEvent<TParameter>(TParameter parameter, [System.Runtime.CompilerServices.CallerMemberName] string eventName = "UNKNOWN")
        {
            if (AppConfig.Recorder == null)
                return;

            // Image elements and paths flagged IgnoreEvents produce no event records.
            if (this is VImage) return;

            if (UIPath.IgnoreEvents) return;

            var info = new UIActionEventInfo
            {
                Action = eventName,
                Path = UIPath.PathString,
                PathPropertyTypes = UIPath.PathPropertyTypeString,
                PathInstanceTypes = UIPath.PathInstanceTypeString
            };
            if (!NO_PARAM.Equals(parameter))
                info.ActionParameters = new[] { new ObjectInfo(typeof(TParameter), parameter) };

            AppConfig.Recorder.RecordUIEvent(info);
        }

        public void RecordState()
        {
            if (AppConfig.Recorder == null)
                return;

            // Gathers recordable properties by reflection, excluding child elements, FlexSettings
            // values, NativeView, Context and anything marked IgnoreState, then appends
            // DumpElementTreeTest.
            var props = this
                        .GetNonDelegateProperties()
                        .Where(p => !(p.GetValue(this) is VElement || p.GetValue(this) is FlexSettings))
                        .Where(p => !(p.Name.In("NativeView", "Context")))
                        .Where(p => !p.IsDefined(typeof(IgnoreStateAttribute)))
                        .Append(GetType().GetProperty("DumpElementTreeTest"))
                        .Select(p => UIControlStateEventInfo.CreateProperty(this, p))
                        .ToArray();
            if (!props.Any())
                return;

            AppConfig.Recorder.RecordControlState(new UIControlStateEventInfo
            {
                ElementPath = UIPath.PathString,
                ElementPathPropertyTypes = UIPath.PathPropertyTypeString,
                ElementPathInstanceTypes = UIPath.PathInstanceTypeString,
                Properties = props,
            });
        }

        /// <summary>
        /// A null parent makes this element the root; each property holding a VElement then gets a
        /// path built from this element and the property name, and is descended into recursively.
        /// </summary>
        public virtual void UpdatePath(VElement parent)
        {
            if (AppConfig.Recorder == null)
                return;

            if (parent == null)
                UIPath = UIPath.CreateRoot(this);

            foreach (var prop in this.GetNonDelegateProperties())
            {
                // Skipping Parent keeps the walk from climbing back up to the element that called
                // it.
                if (prop.GetValue(this) is not VElement child || prop.Name is "Parent") continue;
                child.UIPath = UIPath.Create(child, this, prop);
                child.UpdatePath(this);
            }
        }

        [IgnoreState]
        public bool IsAttached { get; set; }

        [IgnoreState]
        public bool IsDetaching { get; protected set; } = false;

        [IgnoreState]
        protected virtual bool BatchNativeCalls => false;

        /// <summary>
        /// With the default rule, detached elements and those mid-detach skip all native work.
        /// </summary>
        [IgnoreState]
        protected virtual bool IgnoreNativeCalls => !IsAttached || IsDetaching;

        /// <summary>
        ///     Sets the corresponding native property to the current
        ///     value
        /// </summary>
        /// <returns>True if the proper is ignored, otherwise false</returns>
        public virtual bool SetNativeProperty([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            // True means the set was skipped; otherwise EnsureOnUiThread throws
            // NotOnUiThreadException if called off the UI thread.
            if (IgnoreNativeCalls) return true;

            VUtils.EnsureOnUiThread();
            return false;
        }

        /// <summary>
        /// Virtual so subclasses can defer or batch the set instead of applying it immediately.
        /// </summary>
        protected virtual void QueueNativeSet(string propName)
        {
            SetNativeProperty(propName);
        }

        /// <summary>
        /// Returns false only when native calls are ignored; otherwise true, whether or not
        /// properties were pushed on this call.
        /// </summary>
        public virtual bool UpdateUI(bool updateAllProps = false)
        {
            if (IgnoreNativeCalls) return false;

            // If we're updating delegate properties, trigger their updates
            // which should pass the changes onto their ValueProxy (if set)
            var fnProps = this.GetPopulatedFnProperties();
            foreach (var fnProp in fnProps)
            {
                // Trims the two-character suffix to reach the backing property, e.g. 'WidthFn'
                // becomes 'Width', then writes its current value back through VPropertyManager to
                // trigger the update.
                var backingName = fnProp.Name.Remove(fnProp.Name.Length - 2);
                VPropertyManager.SetValue(this, backingName, VPropertyManager.GetValue(this, backingName));
            }

            // Only need to actually attach everything once. 
            if (!updateAllProps && _hasAttachedAllProps) return true;

            foreach (var prop in this.GetNonDelegateProperties())
            {
                if (prop.PropertyType.In(typeof(VVisualElement), typeof(VElement), typeof(FlexSettings)) ||
                    prop.Name.In("Parent", "UIPath", "NativeView", "Count", "Visible")) continue;

                // Each set is marked as a system action for the recorder, then switched back to
                // user, so these pushes are not attributed to the user.
                AppConfig.Recorder?.AsSystem();
                QueueNativeSet(prop.Name);
                AppConfig.Recorder?.AsUser();
            }

            _hasAttachedAllProps = true;
            return true;
        }

        public virtual bool InvokeNative(object[] parameters, string methodName)
        {
            // Same contract as SetNativeProperty: true means skipped, and false means the caller
            // may proceed on the UI thread.
            if (IgnoreNativeCalls) return true;

            VUtils.EnsureOnUiThread();
            return false;
        }

        /// <summary>
        ///     Prepares the element to be removed from its owning
        ///     view. i.e. Releases resource, data binding references,
        ///     etc.
        /// </summary>
        public void Detach()
        {
            // IsDetaching is raised before OnDetach, so under the default rule any property
            // changes made there do not reach the native view.
            IsDetaching = true;
            OnDetach();
            // Clearing _hasAttachedAllProps makes a later UpdateUI push every property again.
            IsAttached = IsDetaching = _hasAttachedAllProps = false;
        }

        public virtual void OnDetach()
        {
        }

        public override void Dispose()
        {
            // Disposing an unattached element does nothing here.
            if (IsAttached)
                Detach();
        }
    }
}
