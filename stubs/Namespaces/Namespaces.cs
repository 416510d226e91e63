// Stand-ins for namespaces that src imports and uses nothing from: FullInspector (an inspector
// add-on), IgnoreSceneExtension, SimpleServerResponseParserSample and MiviTorSDK. Each holds one
// empty marker type so the namespace exists.
namespace FullInspector
{
	public static class FullInspectorNamespace { }
}

namespace IgnoreSceneExtension
{
	public static class IgnoreSceneExtensionNamespace { }
}

namespace SimpleServerResponseParserSample
{
	public static class SimpleServerResponseParserSampleNamespace { }
}

namespace MiviTorSDK
{
	public static class MiviTorSDKNamespace { }
}
