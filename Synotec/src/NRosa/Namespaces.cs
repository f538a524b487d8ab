// Namespaces that project files import with `using` but from which they use no type.
namespace NRosa { }
namespace NRosa.Activity { }
namespace NRosa.Common { }
namespace NRosa.Common.Utils { }
namespace NRosa.Core { }
namespace NRosa.Core.Formplayer { }
namespace NRosa.Core.Logic { }
namespace NRosa.Core.Model.Trace { }
namespace NRosa.Core.Model.Util { }
namespace NRosa.Core.Parser { }
namespace NRosa.Core.Reference { }
namespace NRosa.Core.Services { }
namespace NRosa.Core.Support { }
namespace NRosa.Data { }
namespace NRosa.Form.Api.Constants { }
namespace NRosa.Form.Api.Interface.Elements { }
namespace NRosa.Formmanager.Controller { }
namespace NRosa.Formmanager.Model { }
namespace NRosa.Hosting.ServiceInterface.ServiceModel { }
namespace NRosa.Javarosa.Core.Model { }
namespace NRosa.Javarosa.Core.Model.Condition { }
namespace NRosa.Javarosa.Core.Services { }
namespace NRosa.Mobile.App { }
namespace NRosa.Utilities.IO { }
namespace NRosa.Xpath.Expressions { }
namespace NRosa.Xpath.Value { }

// Types named only by the existing NRosa interface files.
namespace NRosa.Core.Util.Externalizable { public interface Externalizable { } }
namespace NRosa.Core.Services.Transport.Payload { public interface IDataPayload { } }
namespace NRosa.Core.Log { public class LogEntry { } public class StreamLogSerializer { } }
namespace NRosa.Core.Model.Utils { public interface IInstanceVisitor { } }
