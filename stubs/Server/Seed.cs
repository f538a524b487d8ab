// Stands in for the Synotec server's organisation data: the seed files under seed/ (read-only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ServiceStack;
using ServiceStack.Text;
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;

namespace Synotec.Server
{
    public class ServerSeed
    {
        public bool DemoEnabled { get; set; }
        public bool ForgotPasswordEnabled { get; set; }
        public string MapTileProvider { get; set; }
        public string MapTileUrl { get; set; }
        public string MapTileAttribution { get; set; }
        public string SupportPin { get; set; }
        public string AuthenticatorUrl { get; set; }
        public int UploadChunkSize { get; set; } = 65536;
        public int DownloadChunkSize { get; set; } = 65536;
        public int DemoProviderId { get; set; }
        public string DemoLoginId { get; set; }
        /// <summary>Seed file of the app's translations: JSV of translation name to (entry name to text).</summary>
        public string Translations { get; set; }
    }

    public class ProviderSeed
    {
        public ProviderData Provider { get; set; }
        public AppConfigData AppConfig { get; set; }
        public int? MaxUsers { get; set; }
        public string StartScreen { get; set; }
        public string Logo { get; set; }
        public string Letterhead { get; set; }
        public List<KeyValue> Groups { get; set; } = new();
        public List<UserSeed> Users { get; set; } = new();
        public List<ScreenSeed> Screens { get; set; } = new();
        public List<ListSeed> Lists { get; set; } = new();
        public List<DocSeed> Docs { get; set; } = new();
        public List<TaskSeed> Tasks { get; set; } = new();
        public List<PushMessageDto> Notifications { get; set; } = new();
    }

    public class UserSeed
    {
        public int UserId { get; set; }
        public Guid ApiId { get; set; }
        public string LoginId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        public string ExternalId { get; set; }
        public UserType UserType { get; set; }
        public List<string> Groups { get; set; } = new();
        public List<KeyValue> MetaData { get; set; } = new();
        public int LogLevel { get; set; }
        public string StartScreen { get; set; }
        public int MaxDevices { get; set; }
        public bool Suspended { get; set; }
        public List<Guid> Devices { get; set; } = new();
        public string TotpSecret { get; set; }
        public bool TotpEnrolled { get; set; }
        public OidcSeed Oidc { get; set; }
        public ProviderSeed P;
    }

    public class OidcSeed
    {
        public AuthType AuthType { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Subject { get; set; }
        public string Password { get; set; }
    }

    public class ScreenSeed
    {
        public string Name { get; set; }
        public ScreenType ScreenType { get; set; }
        public int VersionNo { get; set; } = 1;
        public string Layout { get; set; }
        public string Elements { get; set; }
        public string Icon { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsHidden { get; set; }
        public string ExternalId { get; set; }
        public List<string> DataSources { get; set; } = new();
        public List<string> MediaFiles { get; set; } = new();
        public string AppTemplate { get; set; }
        public FormConfig Config { get; set; }
        public string BaseConfigJsv { get; set; }
        public Guid Id, Key;
        public string ETag, LayoutText;
    }

    public class ListSeed
    {
        public string Name { get; set; }
        public string ExternalId { get; set; }
        public string HeadersJsv { get; set; }
        public string SortOrderJsv { get; set; }
        public InteractionType Interaction { get; set; }
        public string InteractTarget { get; set; }
        public int InteractColumn { get; set; }
        public string Rows { get; set; }
        public bool Hosted { get; set; }
        public Guid Id;
        public string ETag;
    }

    public class DocSeed
    {
        public string Name { get; set; }
        public string File { get; set; }
        public string Icon { get; set; }
        public string Description { get; set; }
        public string ExternalId { get; set; }
        public int VersionNo { get; set; } = 1;
        public int DisplayOrder { get; set; }
        public bool IsHidden { get; set; }
        public double ReadWithin { get; set; }
        public bool LogUserHasRead { get; set; }
        public bool DownloadOnDemand { get; set; }
        public Guid Id, Key;
        public string ETag;
    }

    public class TaskSeed
    {
        public string Name { get; set; }
        public string ExternalId { get; set; }
        public string Icon { get; set; }
        public int AssignTo { get; set; }
        public string Group { get; set; }
        public bool? UserMustClaim { get; set; }
        public bool? UserCanReassign { get; set; }
        public bool UserCanReject { get; set; }
        public bool? AutoComplete { get; set; }
        public bool DisableNotes { get; set; }
        public string AdditionalInfo { get; set; }
        public string CompleteAtText { get; set; }
        public double CompleteAtLat { get; set; }
        public double CompleteAtLon { get; set; }
        public int PerformWithin { get; set; }
        public int StartInDays { get; set; }
        public int DueInDays { get; set; } = 7;
        public List<ActivitySeed> Activities { get; set; } = new();
        public List<TaskFileSeed> Files { get; set; } = new();
        public Guid Id;
    }

    public class ActivitySeed
    {
        public int SeqNo { get; set; }
        public TaskActivityType ActivityType { get; set; }
        public string Details { get; set; }
        public string Form { get; set; }
        public string Doc { get; set; }
        public bool IsOptional { get; set; }
        public string Prefill { get; set; }
        public List<string> PrefillFiles { get; set; } = new();
        /// <summary>The workflow steps taken so far (JSV list of FormStepResult) sent with the prefilled entry.</summary>
        public string StepsJsv { get; set; }
    }

    public class TaskFileSeed
    {
        public string File { get; set; }
        public string Desc { get; set; }
        public bool OnDemand { get; set; }
    }

    /// <summary>
    /// Loads seed/server.json and seed/providers/*.json. Ids are derived from names, so they stay
    /// the same across restarts; ETags are hashes of what is sent. Text in layouts, targets and
    /// configs may name other objects: $screen(Name) and $doc(Name) give their keys, $list(Name)
    /// the list id. Seed files end with a newline, which the app's JSV reader does not take, so it is cut.
    /// </summary>
    public class Seed
    {
        public string Root;
        public ServerSeed Server;
        public Dictionary<int, ProviderSeed> Providers = new();
        public DateTime Loaded = DateTime.UtcNow;
        public string TranslationJsv, TranslationETag;

        public Seed(string root)
        {
            Root = root;
            Server = Read<ServerSeed>("server.json");
            TranslationJsv = Text(Server.Translations);
            TranslationETag = Hash(TranslationJsv);
            foreach (var f in Directory.GetFiles(Path.Combine(root, "providers"), "*.json").OrderBy(f => f))
            {
                var p = Wire.FromJson<ProviderSeed>(File.ReadAllText(f));
                var pid = p.Provider.Id;
                Providers[pid] = p;
                foreach (var u in p.Users)
                {
                    u.P = p;
                    if (u.ApiId == Guid.Empty) u.ApiId = Id(pid, "user", u.UserId.ToString());
                }
                foreach (var l in p.Lists) l.Id = Id(pid, "list", l.Name);
                foreach (var d in p.Docs)
                {
                    d.Key = Id(pid, "dockey", d.Name);
                    d.Id = Id(pid, "doc", d.Name + ":" + d.VersionNo);
                    d.ETag = Hash(d.Name + d.VersionNo + Convert.ToBase64String(Bytes(d.File)));
                }
                foreach (var s in p.Screens)
                {
                    s.Key = Id(pid, "screenkey", s.Name);
                    s.Id = Id(pid, "screen", s.Name + ":" + s.VersionNo);
                }
                foreach (var s in p.Screens)
                {
                    s.LayoutText = Refs(p, Text(s.Layout));
                    s.ETag = Hash(s.VersionNo + s.LayoutText + Text(s.Elements) + s.Config.ToJson() + s.BaseConfigJsv + s.Icon + s.DisplayOrder + s.IsHidden);
                }
                foreach (var l in p.Lists) l.ETag = Hash(l.HeadersJsv + l.SortOrderJsv + l.Interaction + l.InteractTarget + l.InteractColumn + l.Hosted + Text(l.Rows));
                foreach (var t in p.Tasks) t.Id = Id(pid, "task", t.Name);
                if (p.AppConfig != null) p.AppConfig = Wire.FromJson<AppConfigData>(Refs(p, Wire.ToJson(p.AppConfig)));
                p.Provider.ETag = Hash(p.Provider.ToJson() + p.AppConfig.ToJson());
            }
        }

        T Read<T>(string rel) => Wire.FromJson<T>(File.ReadAllText(Path.Combine(Root, rel)));
        public string PathOf(string rel) => rel == null ? null : Path.Combine(Root, rel);
        public string Text(string rel)
        {
            if (rel == null) return null;
            if (File.Exists(PathOf(rel))) return File.ReadAllText(PathOf(rel)).TrimEnd('\r', '\n');
            Console.Error.WriteLine("seed: missing file " + rel);
            return null;
        }
        public byte[] Bytes(string rel) => rel == null ? Array.Empty<byte>() : File.ReadAllBytes(PathOf(rel));

        public static Guid Id(int pid, string kind, string name) =>
            new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{pid}:{kind}:{name}")));

        public static string Hash(string s) =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(s ?? ""))).Substring(0, 16).ToLowerInvariant();

        public string Refs(ProviderSeed p, string text) => text == null ? null : Regex.Replace(text, @"\$(screen|doc|list)\(([^)]*)\)", m =>
        {
            var name = m.Groups[2].Value;
            var id = m.Groups[1].Value switch
            {
                "screen" => p.Screens.First(s => s.Name == name).Key,
                "doc" => p.Docs.First(d => d.Name == name).Key,
                _ => p.Lists.First(l => l.Name == name).Id
            };
            // a form's slistid is matched as the app writes a list id (Guid.ToString())
            return m.Groups[1].Value == "list" ? id.ToString() : id.ToString("N");
        });

        /// <summary>The screen as the app gets it; $site in its layout is the site root.</summary>
        public ScreenData ToScreen(ProviderSeed p, ScreenSeed s, string site = null) => new ScreenData
        {
            Id = s.Id,
            ProviderId = p.Provider.Id,
            ScreenKey = s.Key,
            ScreenType = s.ScreenType,
            Status = ScreenStatus.Published,
            Name = s.Name,
            VersionNo = s.VersionNo,
            ExternalId = s.ExternalId,
            LastUpdated = Loaded,
            Icon = s.Icon,
            DisplayOrder = s.DisplayOrder,
            IsHidden = s.IsHidden,
            DataSourceJsv = s.DataSources.Count == 0 ? null : TypeSerializer.SerializeToString(s.DataSources.Select(n => p.Lists.First(l => l.Name == n).Id).ToList()),
            MediaFileJsv = s.MediaFiles.Count == 0 ? null : TypeSerializer.SerializeToString(s.MediaFiles.Select(Path.GetFileName).ToList()),
            AppTemplateName = s.AppTemplate == null ? null : Path.GetFileName(s.AppTemplate),
            BaseConfigJsv = s.BaseConfigJsv,
            ConfigJsv = s.Config == null ? null : TypeSerializer.SerializeToString(s.Config),
            LayoutJsv = site == null ? s.LayoutText : s.LayoutText?.Replace("$site", site),
            ElementsJsv = Text(s.Elements),
            ETag = s.ETag
        };

        public DocDefinitionData ToDoc(ProviderSeed p, DocSeed d) => new DocDefinitionData
        {
            Id = d.Id,
            ProviderId = p.Provider.Id,
            Name = d.Name,
            DocKey = d.Key,
            ExternalId = d.ExternalId,
            Description = d.Description,
            LastUpdated = Loaded,
            VersionNo = d.VersionNo,
            ReadWithin = d.ReadWithin,
            LogUserHasRead = d.LogUserHasRead,
            Icon = d.Icon,
            DisplayOrder = d.DisplayOrder,
            IsHidden = d.IsHidden,
            FileName = Path.GetFileName(d.File),
            ETag = d.ETag,
            DownloadOnDemand = d.DownloadOnDemand
        };

        /// <summary>The CSV rows of a list, header row left out; $site in a cell is the site root.</summary>
        public List<List<string>> Rows(ListSeed l, string site) => Csv(Text(l.Rows).Replace("$site", site)).Skip(1).ToList();

        public DataSourceData ToList(ProviderSeed p, ListSeed l, string site)
        {
            var d = new DataSourceData
            {
                Id = l.Id,
                ProviderId = p.Provider.Id,
                ETag = l.ETag,
                Name = l.Name,
                ExternalId = l.ExternalId,
                HeadersJsv = l.HeadersJsv,
                SortOrderJsv = l.SortOrderJsv,
                Interaction = l.Interaction,
                InteractTarget = Refs(p, l.InteractTarget),
                InteractColumn = l.InteractColumn
            };
            if (l.Hosted)
            {
                d.ConnectorType = "HostedGet";
                d.ConnectorConfig = TypeSerializer.SerializeToString(new Dictionary<string, string> { ["TargetUrl"] = site + "/hosted/get?src=" + l.ExternalId });
                return d;
            }
            var rows = Rows(l, site);
            var cols = rows.Count == 0 ? 0 : rows.Max(r => r.Count);
            d.ShardedJsvColumns = Enumerable.Range(0, cols)
                .Select(i => TypeSerializer.SerializeToString(rows.Select(r => i < r.Count ? r[i] : "").ToList())).ToList();
            return d;
        }

        public static List<List<string>> Csv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < (text ?? "").Length; i++)
            {
                var c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else cell.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(cell.ToString()); cell.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(cell.ToString()); cell.Clear();
                    if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                    row = new List<string>();
                }
                else cell.Append(c);
            }
            if (cell.Length > 0 || row.Count > 0) { row.Add(cell.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
