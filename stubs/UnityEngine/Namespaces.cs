// Stands in for UnityEngine.Networking and the Unity UI Extensions package: src imports these namespaces and uses none of their types.
namespace UnityEngine.Networking { internal static class Imported { } }
namespace UnityEngine.UI.Extensions { internal static class Imported { } }
