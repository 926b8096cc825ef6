using UnityEngine;

/// <summary>
/// The mine's scenery. It has no behaviour of its own yet: Controller keeps a reference for its
/// empty LoadEnvironment step. It lives in the global namespace so the name wins over
/// System.Environment in files that import System.
/// </summary>
public class Environment : MonoBehaviour
{
}
