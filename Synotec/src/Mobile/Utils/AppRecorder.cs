/*
 * Records a session of app activity into a timestamped folder. Each Record* call ends in AddEvent,
 * which drops the event while recording is paused; otherwise it serializes the info object and
 * queues it with a tick timestamp and the milliseconds since the previous event. Every file
 * written into the folder takes a three-digit prefix from one shared counter, so the app context
 * (written in the constructor), state-dump archives and event files are numbered in the order they
 * were produced. Recording starts paused until Resume, or a login while WaitForLogin is set,
 * switches it on. Finish writes the events, zips the folder, deletes it and clears the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Synotec.Common;
using Synotec.Common.Http;
using Synotec.Common.Utils;
using Synotec.Mobile.UI;
using ServiceStack.Text;

namespace Synotec.Mobile.Utils
{
    public class AppRecorder 
    {
        /// <summary>
        /// Events in arrival order; SaveEvents serializes the queue without draining it, and only
        /// Finish clears it.
        /// </summary>
        private Queue<AppEvent> Events { get; set; } = new Queue<AppEvent>();
        /// <summary>
        /// Snapshot last passed to AddEvent by RecordDeviceInfo, compared as JSON to skip unchanged
        /// device states.
        /// </summary>
        private DeviceInfo lastDeviceInfo;
        /// <summary>
        /// MinValue means no event has been added yet, which makes the first event's ElapsedMs 0.
        /// </summary>
        private DateTime lastEventUtcNow = DateTime.MinValue;
        /// <summary>
        /// True until the first RecordUserLogin; that login dumps the whole app folder, and later
        /// logins dump only the user folder.
        /// </summary>
        private bool IsFirstLogin { get; set; } = true;

        /// <summary>
        /// Nesting counter, so each AsSystem needs a matching AsUser; for example, two AsSystem
        /// calls and one AsUser leave it at 1, still system.
        /// </summary>
        private bool IsSystem => _systemCount > 0;
        public void AsSystem() => _systemCount++;
        public void AsUser() => _systemCount--;
        private int _systemCount = 0;

        private bool IsRecording { get; set; }
        private bool WaitForLogin { get; set; }
        private bool AcceptUserStateCapture { get; set; } = true;
        private string Name { get; set; }
        private string RecordingPath { get; set; }

        /// <summary>
        /// Builds the folder name from the UTC clock as yyyyMMdd_HHmmss_name, each part
        /// zero-padded; hour 9, minute 5, second 7 give the time part 090507.
        /// </summary>
        public AppRecorder(string name)
        {
            var now = CoreTime.UtcNow;

            var year = now.Year;
            var month = now.Month.ToString().PadLeft(2, '0');
            var day = now.Day.ToString().PadLeft(2, '0');
            var dt = $"{year}{month}{day}";

            var time = now.Hour.ToString().PadLeft(2, '0') + now.Minute.ToString().PadLeft(2, '0') + now.Second.ToString().PadLeft(2, '0');
            Name = $"{dt}_{time}_{name}";

            // The recording root is created before the nested folder so the inner create has a
            // parent.
            RecordingPath = Path.Combine(AppConfig.FileSystem.AppRecordingRoot, Name);

            AppConfig.FileSystem.DirectoryCreate(AppConfig.FileSystem.AppRecordingRoot);
            AppConfig.FileSystem.DirectoryCreate(RecordingPath);

            // This is the first call to NextFilePrefix, so the app context file always gets prefix
            // 000.
            SaveAppContext();
        }

        public void RecordUIEvent(UIActionEventInfo info)
        {
            // UI events become SystemAction inside an AsSystem/AsUser block; only UserAction
            // events face the presenter/view filter in AddEvent.
            AddEvent(IsSystem ? AppEventType.SystemAction : AppEventType.UserAction, info);
        }

        public void RecordWaitForPresenterEvent(WaitForPREventInfo info)
        {
            AddEvent(AppEventType.WaitForPresenter, info);
        }

        public void RecordCurrentPresenterMethodCall(CurrentPresenterMethodCallInfo info)
        {
            AddEvent(AppEventType.CurrentPresenterMethodCall, info);
        }

        public void RecordHotDataCall(HotDataCallInfo info)
        {
            AddEvent(AppEventType.HotDataCall, info);
        }

        public void RecordGeoCapture(GeoCaptureInfo info)
        {
            AddEvent(AppEventType.GeoCapture, info);
        }

        public void RecordControlState(UIControlStateEventInfo info)
        {
            AddEvent(AppEventType.UIControlState, info);
        }

        /// <summary>
        /// Archives either the current user's folder or the whole app folder into a numbered
        /// .userdata or .appdata file, then logs a StateDump event naming it. It returns before
        /// reading NextFilePrefix while paused, so no number is used up.
        /// </summary>
        public void RecordAppState(bool userOnly)
        {
            if (!IsRecording)
                return;

            var physicalFolder = userOnly ? AppConfig.FileSystem.UserRoot : AppConfig.FileSystem.AppRoot;
            var fileName = $"{NextFilePrefix}.{(userOnly ? "user" : "app")}data";
            var fp = Path.Combine(RecordingPath, fileName);
            // A leftover archive with the same name is removed before the new one is built.
            if (File.Exists(fp))
                File.Delete(fp);
            DbHelper.ResetConnections();
            AppConfig.FileSystem.DirectoryCreateArchive(physicalFolder, fp);

            // UserFolderName holds the user id as text only for a user-only dump; a full dump
            // leaves it empty.
            AddEvent(AppEventType.StateDump, new StateDumpEventInfo()
            {
                UserOnly = userOnly,
                FileName = fileName,
                UserFolderName = userOnly ? AppConfig.User.Id.ToString() : string.Empty
            });
        }

        /// <summary>
        /// If ResumeAfterLogin paused recording, this resumes it before capturing, so the state
        /// dump and the login event are both kept.
        /// </summary>
        public void RecordUserLogin()
        {
            if (WaitForLogin)
                Resume();

            RecordAppState(userOnly: !IsFirstLogin);
            IsFirstLogin = false;

            // Captures the provider, user and device identity as they stand after login.
            UserLoginInfo info = new UserLoginInfo()
            {
                ServiceURL = AppConfig.GetProdAPIUrl(),
                ProviderId = AppConfig.Provider.Id,
                ProviderName = AppConfig.Provider.Name,
                UserId = AppConfig.User.Id,
                UserEmail = AppConfig.User.EmailAddress,
                UserFirstname = AppConfig.User.FirstName,
                UserLastname = AppConfig.User.LastName,
                DeviceId = AppConfig.DeviceInfo.GetDeviceId().ToString(),
            };

            AddEvent(AppEventType.UserLogin, info);
        }

        /// <summary>
        /// Adds a DeviceInfo event only when forced or when the JSON differs from the stored
        /// snapshot. The snapshot is replaced whenever that test passes, even if AddEvent drops the
        /// event while paused.
        /// </summary>
        public void RecordDeviceInfo(bool force = false)
        {
            DeviceInfo info = new DeviceInfo(AppConfig.DeviceInfo.ScreenWidth, AppConfig.DeviceInfo.ScreenHeight, AppConfig.DeviceInfo.ScreenInsets,
                AppConfig.DeviceInfo.IsTablet, AppConfig.DeviceInfo.IsLandscape, AppConfig.DeviceInfo.MouseOnly, AppConfig.DeviceInfo.VerticalScrollBarWidth, AppConfig.DeviceInfo.HorizontalScrollBarHeight);

            if (force || info.ToJson() != lastDeviceInfo.ToJson())
            {
                AddEvent(AppEventType.DeviceInfo, info);
                lastDeviceInfo = info;
            }
        }

        /// <summary>
        /// Common sink for all event types; while paused it returns at once without touching the
        /// queue or the elapsed-time clock.
        /// </summary>
        private void AddEvent(AppEventType type, object info)
        {
            if (!IsRecording)
                return;

            // For example, a path types string OrdersPresenter/List/Row passes only while the
            // current presenter's or view's type is named OrdersPresenter. Info that is not a
            // UIActionEventInfo gives null, which passes only when the presenter or the view is
            // itself null.
            if (type == AppEventType.UserAction)
            {
                // Only record user events if control's presenter and the current vpage match.
                if (((info as UIActionEventInfo)?.PathPropertyTypes.Split('/')?[0]) != AppConfig.Navigation.CurrentPresenter?.GetType().Name)
                    if (((info as UIActionEventInfo)?.PathPropertyTypes.Split('/')?[0]) != AppConfig.Navigation.CurrentVView?.GetType().Name)
                        return;
            }

            var now = CoreTime.UtcNow;
            // Gap since the previous added event, truncated to whole milliseconds; events at 1.250
            // s and 2.000 s give 750. The first event, compared against MinValue, gets 0.
            var elapsedMs = lastEventUtcNow.IsEqualToTheSecond(DateTime.MinValue) ? 0 : (int)(now - lastEventUtcNow).TotalMilliseconds;
            // Info is stored as a TypeSerializer string; AppEvent.GetInfo turns it back into an
            // object.
            Events.Enqueue(new AppEvent()
            {
                Type = type,
                Info = TypeSerializer.SerializeToString(info),
                TimeStamp = now.Ticks,
                ElapsedMs = elapsedMs,
            });
            lastEventUtcNow = now;
        }

        /// <summary>
        /// Each call writes the full queue to a new numbered .events file, so repeated calls leave
        /// growing snapshots with rising prefixes.
        /// </summary>
        public void SaveEvents()
        {
            string text = TypeSerializer.SerializeToString(Events);
            string fp = Path.Combine(RecordingPath, $"{NextFilePrefix}.events");
            AppConfig.FileSystem.FileWriteText(fp, text, false);
        }

        /// <summary>
        /// Writes a numbered .appContext file holding the device's local time-zone id.
        /// </summary>
        public void SaveAppContext()
        {
            string text = TypeSerializer.SerializeToString(new AppContext());
            string fp = Path.Combine(RecordingPath, $"{NextFilePrefix}.appContext");
            AppConfig.FileSystem.FileWriteText(fp, text, false);
        }

        int FileCount { get; set; }

        /// <summary>
        /// Each read uses up a number: it returns the current count padded to three digits, then
        /// increments it. So 0 gives 000, 7 gives 007, and 1000 gives 1000, since PadLeft never
        /// truncates.
        /// </summary>
        string NextFilePrefix
        {
            get
            {
                int count = FileCount;
                FileCount++;
                return count.ToString().PadLeft(3, '0');
            }
        }

        /// <summary>
        /// Pauses and sets WaitForLogin so the next RecordUserLogin resumes recording; by default
        /// it also logs out.
        /// </summary>
        public void ResumeAfterLogin(bool logout = true)
        {
            WaitForLogin = true;
            Pause();
            if (logout)
                AppConfig.Navigation.LogOut(null, true);
        }

        public void Pause()
        {
            IsRecording = false;
        }

        public void Resume()
        {
            IsRecording = true;
        }

        /// <summary>
        /// The events file is written into the folder before the folder is zipped to
        /// &lt;folder&gt;.zip, and the folder is deleted only after the archive exists.
        /// </summary>
        public void Finish()
        {
            SaveEvents();

            AppConfig.FileSystem.DirectoryCreateArchive(RecordingPath, $"{RecordingPath}.zip");
            AppConfig.FileSystem.DirectoryDelete(RecordingPath);

            Events.Clear();
        }
    }

    /// <summary>
    /// Serialized by SaveAppContext; the property default captures the local time-zone id when the
    /// object is created.
    /// </summary>
    public class AppContext
    {
        public string TimeZoneInfoId { get; set; } = TimeZoneInfo.Local.Id;
    }

    public class AppEvent
    {
        public AppEventType Type { get; set; }
        public string Info { get; set; }
        public long TimeStamp { get; set; }
        public long ElapsedMs { get; set; }

        /// <summary>Holds the deserialized value of Info</summary>
        private object _info;

        public override string ToString()
        {
            return $"{Type}: {Info}";
        }

        /// <summary>
        /// Deserializes Info on the first call and caches the result. Later calls return that
        /// cached object cast to the requested type, so asking for a different type afterwards
        /// gives null instead of a fresh deserialize.
        /// </summary>
        public TEventInfo GetInfo<TEventInfo>() where TEventInfo : class
        {
            if (_info == null)
                _info = TypeSerializer.DeserializeFromString<TEventInfo>(Info);
            return _info as TEventInfo;
        }
    }

    public class UIActionEventInfo
    {
        public string Path { get; set; }
        /// <summary>
        /// A '/'-separated list whose first segment AddEvent compares to the current presenter or
        /// view type name.
        /// </summary>
        public string PathPropertyTypes { get; set; }
        public string PathInstanceTypes { get; set; }
        public string Action { get; set; }
        public ObjectInfo[] ActionParameters { get; set; }
    }

    /// <summary>
    /// Typed description of one value: its type name, its serialized text, and flags naming the
    /// detected shape. Tuples, List&lt;T&gt; and Dictionary&lt;,&gt; get child entries in
    /// TypedItems, and whitelisted types get per-property entries in TypedProperties, all built
    /// recursively.
    /// </summary>
    public class ObjectInfo
    {
        public string Type { get; set; }
        public string Value { get; set; }
        public bool? IsEnum { get; set; }
        public bool? IsNull { get; set; }
        public bool? IsTuple { get; set; }
        public bool? IsGenericList { get; set; }
        public bool? IsDictionary { get; set; }
        public bool? IsComplexObject { get; set; }
        public bool? IsRecusiveFlex { get; set; }

        public ObjectInfo[] TypedItems { get; set; }
        public PropertyState[] TypedProperties { get; set; }
        public string SerializeTag { get; set; }

        /// <summary>
        /// Type comes from the declared parameter type, not the runtime type. Value is serialized
        /// whole even when child entries are also built, and flags stay null rather than false when
        /// they do not apply.
        /// </summary>
        public ObjectInfo(Type parameterType, object value)
        {
            Type = RecorderUtils.GetNameWithGenericArguments(parameterType);
            if (value == null)
                IsNull = true;
            else
                Value = TypeSerializer.SerializeToString(value);

            if (parameterType.IsEnum)
                IsEnum = true;

            // DateTime values also record their Kind name, such as Utc, in SerializeTag.
            if (value is DateTime)
            {
                var dt = (DateTime)value;
                SerializeTag = dt.Kind.ToString();
            }

            // At most one shape is chosen, tested in this order; a null value still sets the flag,
            // but the helper then returns null.
            if (IsTupleType(parameterType))
            {
                IsTuple = true;
                TypedItems = GetTupleItems(parameterType, value);
            }
            else if (IsGenericListType(parameterType))
            {
                IsGenericList = true;
                TypedItems = GetGenericListItems(parameterType, value);
            }
            else if (IsDictionaryType(parameterType))
            {
                IsDictionary = true;
                TypedItems = GetDictionaryItems(parameterType, value);
            }
            else if (IsComplexObjectType(parameterType))
            {
                IsComplexObject = true;
                TypedProperties = GetComplexObjectProperties(parameterType, value);
            }
        }

        /// <summary>
        /// Reads Item1, Item2 and so on by reflection, pairing each with the matching generic
        /// argument. It stops at the first missing property, such as the eighth argument of an
        /// eight-argument tuple, whose property is named Rest.
        /// </summary>
        private static ObjectInfo[] GetTupleItems(Type type, object value)
        {
            if (value == null || !IsTupleType(type))
                return null;

            var info = new List<ObjectInfo>();

            var arguments = type.GenericTypeArguments;
            for (int i = 0; i < type.GenericTypeArguments.Length; i++)
            {
                var propertyInfo = type.GetProperty(string.Format("Item{0}", i + 1));
                if (propertyInfo == null)
                    break;
                var item = propertyInfo.GetValue(value);
                info.Add(new ObjectInfo(arguments[i], item));
            }
            return info.ToArray();
        }

        /// <summary>
        /// Each element is described by its runtime type rather than T; a List&lt;object&gt;
        /// holding 1 and "a" yields entries typed Int32 and String.
        /// </summary>
        private static ObjectInfo[] GetGenericListItems(Type type, object value)
        {
            if (value == null || !IsGenericListType(type))
                return null;

            var info = new List<ObjectInfo>();

            foreach (var item in value as System.Collections.IEnumerable)
                info.Add(new ObjectInfo(item.GetType(), item));

            return info.ToArray();
        }

        /// <summary>
        /// Copies Keys and Values into new List&lt;TKey&gt; and List&lt;TValue&gt; and returns two
        /// entries, keys first, which expand as generic lists. Both are read from the same
        /// dictionary, so index i in one pairs with index i in the other.
        /// </summary>
        private static ObjectInfo[] GetDictionaryItems(Type type, object value)
        {
            if (value == null || !IsDictionaryType(type))
                return null;
            var keysProperty = type.GetProperty("Keys");
            var valuesProperty = type.GetProperty("Values");
            if (keysProperty == null || valuesProperty == null)
                return null;

            var dictionaryKeys = keysProperty.GetValue(value) as System.Collections.IEnumerable;
            var dictionaryValues = valuesProperty.GetValue(value) as System.Collections.IEnumerable;
            if (dictionaryKeys == null || dictionaryValues == null)
                return null;

            var keysType = typeof(System.Collections.Generic.List<>);
            var keysConstructed = keysType.MakeGenericType(type.GenericTypeArguments[0]);
            var keys = Activator.CreateInstance(keysConstructed) as System.Collections.IList;
            foreach (var key in dictionaryKeys)
                keys.Add(key);

            var valuesType = typeof(System.Collections.Generic.List<>);
            var valuesConstructed = valuesType.MakeGenericType(type.GenericTypeArguments[1]);
            var values = Activator.CreateInstance(valuesConstructed) as System.Collections.IList;
            foreach (var val in dictionaryValues)
                values.Add(val);

            return new[]
                   {
                       new ObjectInfo(keysConstructed, keys),
                       new ObjectInfo(valuesConstructed, values),
                   };
        }

        /// <summary>
        /// One PropertyState per property from GetNonDelegateProperties, each described by its
        /// declared type and current value.
        /// </summary>
        private static PropertyState[] GetComplexObjectProperties(Type type, object value)
        {
            if (value == null || !IsComplexObjectType(type))
                return null;

            var info = new List<PropertyState>();

            foreach (var propertyInfo in value.GetNonDelegateProperties())
            {
                var propertyState = new PropertyState()
                {
                    Name = propertyInfo.Name,
                    ObjectInfo = new ObjectInfo(propertyInfo.PropertyType, propertyInfo.GetValue(value)),
                };
                info.Add(propertyState);
            }
            return info.ToArray();
        }

        /// <summary>
        /// Matches the non-generic Tuple and the generic Tuple definitions with one to eight
        /// arguments; ValueTuple does not match.
        /// </summary>
        private static bool IsTupleType(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            // ReSharper disable once PossibleUnintendedReferenceComparison
            if (type == typeof(Tuple))
                return true;
            if (!type.IsGenericType)
                return false;
            var genericType = type.GetGenericTypeDefinition();
            return genericType.In(
                typeof(Tuple<>),
                typeof(Tuple<,>),
                typeof(Tuple<,,>),
                typeof(Tuple<,,,>),
                typeof(Tuple<,,,,>),
                typeof(Tuple<,,,,,>),
                typeof(Tuple<,,,,,,>),
                typeof(Tuple<,,,,,,,>),
                typeof(Tuple<,,,,,,,>));
        }

        /// <summary>
        /// Only List&lt;T&gt; itself counts; other list or enumerable types fall through to the
        /// next test.
        /// </summary>
        private static bool IsGenericListType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool IsDictionaryType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>);
        }

        /// <summary>
        /// Complex objects are an exact-type whitelist; subclasses and any other class are not
        /// expanded into properties.
        /// </summary>
        private static bool IsComplexObjectType(Type type)
        {
            return type.In(
                typeof(GalleryImageData),
                typeof(GeoPoint),
                typeof(GeoPosition),
                typeof(MapSelectionChangedArgs),
                typeof(MapRegion),
                typeof(CornerRadius),
                typeof(GradientPoint),
                typeof(FlexSpacing)
            );
        }
    }
}
