// Stands in for the Synotec server's database: runtime state in memory, written through to the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using ServiceStack.Text;
using Synotec.Common;

namespace Synotec.Server
{
    /// <summary>ServiceStack.Text with the server's settings: UTC \/Date(ms)\/ dates, nulls left out.</summary>
    public static class Wire
    {
        static readonly Config Cfg = new Config { AssumeUtc = true, AlwaysUseUtc = true, DateHandler = DateHandler.TimestampOffset };
        public static T FromJson<T>(string s) { using (JsConfig.With(Cfg)) return JsonSerializer.DeserializeFromString<T>(s); }
        public static string ToJson(object o) { using (JsConfig.With(Cfg)) return JsonSerializer.SerializeToString(o, o.GetType()); }
    }

    /// <summary>An error the client reads as ResponseStatus.ErrorCode (and as the reason phrase).</summary>
    public class WireError : Exception
    {
        public string Code;
        public int Status;
        public WireError(string code, string message, int status) : base(message) { Code = code; Status = status; }
    }

    public class DeviceState
    {
        public Guid DeviceId { get; set; }
        public bool TwoFaTrusted { get; set; }
        public DateTime LastSeen { get; set; }
    }

    public class UserState
    {
        public List<DeviceState> Devices { get; set; } = new();
        public string Password { get; set; }
        public DateTime LastPasswordChange { get; set; }
        public string TotpSecret { get; set; }
        public bool TotpEnrolled { get; set; }
        public string PnsId { get; set; }
        public GeoPosition Location { get; set; }
        /// <summary>One-shot support requests for the next content sync.</summary>
        public string DumpRequest { get; set; }
        public List<MissingFileRequest> MissingFileRequests { get; set; }
    }

    public class ActivityState
    {
        public bool IsComplete { get; set; }
        public DateTime CompleteTime { get; set; }
        public Guid OutcomeId { get; set; }
        public int Rev { get; set; }
    }

    public class TaskState
    {
        public Guid Id { get; set; }
        public int ProviderId { get; set; }
        public string Name { get; set; }
        public int AssignedUserId { get; set; }
        public TaskStatus Status { get; set; }
        public string StatusReason { get; set; }
        public string UserNotes { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime CompleteTime { get; set; }
        public double ActualCompleteLat { get; set; }
        public double ActualCompleteLon { get; set; }
        public int Rev { get; set; }
        public Dictionary<int, ActivityState> Activities { get; set; } = new();
    }

    public class EntryState
    {
        public Guid Id { get; set; }
        public int ProviderId { get; set; }
        public int UserId { get; set; }
        public Guid FormId { get; set; }
        public Guid? TaskId { get; set; }
        public DateTime ReceivedUtc { get; set; }
        public List<string> FileNames { get; set; } = new();
        public List<string> Received { get; set; } = new();
        public bool Complete { get; set; }
    }

    public class UploadState
    {
        public string UploadName { get; set; }
        public Guid EntryId { get; set; }
        public int ProviderId { get; set; }
        public string Filename { get; set; }
        public int Bytes { get; set; }
        public int Parts { get; set; }
    }

    /// <summary>
    /// Devices, changed credentials, tasks, received entries, uploads in parts and counters. Every
    /// change goes through Save, which writes state.json into the data folder.
    /// </summary>
    public class State
    {
        public Dictionary<string, UserState> Users { get; set; } = new();
        public Dictionary<Guid, TaskState> Tasks { get; set; } = new();
        public Dictionary<Guid, EntryState> Entries { get; set; } = new();
        public Dictionary<string, UploadState> Uploads { get; set; } = new();
        public Dictionary<string, int> Counters { get; set; } = new();

        public string DataDir;
        string FilePath => Path.Combine(DataDir, "state.json");

        public static State Load(string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            var path = Path.Combine(dataDir, "state.json");
            var s = File.Exists(path) ? Wire.FromJson<State>(File.ReadAllText(path)) : new State();
            s.DataDir = dataDir;
            return s;
        }

        public void Save()
        {
            var tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, Wire.ToJson(this));
            File.Move(tmp, FilePath, true);
        }

        public UserState User(UserSeed u)
        {
            var key = u.P.Provider.Id + ":" + u.UserId;
            if (!Users.TryGetValue(key, out var s))
            {
                Users[key] = s = new UserState { TotpSecret = u.TotpSecret, TotpEnrolled = u.TotpEnrolled };
                foreach (var d in u.Devices) s.Devices.Add(new DeviceState { DeviceId = d });
            }
            return s;
        }

        public string EntryDir(int pid, Guid entryId) => Path.Combine(DataDir, "entries", pid.ToString(), entryId.ToString("N"));
    }
}
