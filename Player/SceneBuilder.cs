using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// Builds a scene in code, as the Unity player loads a scene file: the objects and prefabs named in
/// the scene's settings file (src/Scenes/NAME.json) with their components, the inspector values read
/// through JsonUtility, and every other serialized reference wired generically.
///
/// File format: { "prefabs": { NAME: SPEC }, "objects": { NAME: SPEC } }. A SPEC is an object whose
/// keys are component type names (value: that component's inspector values) and directives:
/// "$active": false (built hidden: a dialog), "$children": [SPEC, ...], "$position": [x, y, z],
/// "$name", "$parent": "Root/child" (built under that object), "$wrap": NAME (inside a new bare
/// object of that name), "$click": "Method[:arg]" or "Type.Method[:arg]" (the Inspector's On Click
/// entry of the object's Button or GUIButton, a Button being added when it has neither: a method of the component
/// whose field holds the object, or of the component of that type in the same prefab, else in the
/// scene; an object argument is a scene path).
/// A SPEC may also be a string "Text+UpgradeEffect" (a child with those components) or an array of
/// child SPECs. Reference fields take: nothing (a field typed as a game component points at the
/// scene's one, else a blank placeholder child), a SPEC for the placeholder, "@Prefab", "=Root/child"
/// (an object built earlier), a name (for sprites and sounds: a blank asset of that name), null, a
/// count (arrays: that many placeholders) or an array of these. A struct's "$inactive": true builds
/// the GameObject placeholders of its fields hidden, and its "$parent" builds them under that object.
/// </summary>
public static class SceneBuilder
{
    private static readonly Assembly game = typeof(Controller).Assembly;
    private static readonly Assembly engine = typeof(GameObject).Assembly;

    public static string folder = Path.Combine(AppContext.BaseDirectory, "Scenes");

    /// <summary>Objects built hidden, the scene's dialogs; show lists the open ones.</summary>
    public static readonly List<GameObject> dialogs = new List<GameObject>();

    private class Pending
    {
        public Component component;
        public JsonObject values;
        public GameObject prefab;
    }

    private static Dictionary<string, GameObject> prefabs;
    private static List<Component> sceneComponents;
    /// <summary>Components named in a spec (not made for a field's placeholder): what fields of their type point at.</summary>
    private static HashSet<Component> declared;
    /// <summary>The component whose fields are being wired: what a placeholder's "$click" calls.</summary>
    private static Component wiring;
    /// <summary>"$click" entries, wired once every object and component of the scene is built.</summary>
    private static List<(GameObject go, string entry, Component holder)> clicks;

    public static void Build(string scene)
    {
        string file = Path.Combine(folder, scene + ".json");
        if (!File.Exists(file))
            throw new FileNotFoundException("Scene '" + scene + "' has no settings file", file);

        JsonObject root = JsonNode.Parse(File.ReadAllText(file)).AsObject();
        prefabs = new Dictionary<string, GameObject>();
        sceneComponents = new List<Component>();
        declared = new HashSet<Component>();
        clicks = new List<(GameObject, string, Component)>();
        dialogs.RemoveAll(d => d == null);

        List<Pending> pending = new List<Pending>();

        if (root["prefabs"] is JsonObject prefabSpecs)
            foreach (KeyValuePair<string, JsonNode> pair in prefabSpecs)
            {
                GameObject go = CreateObject(pair.Key, pair.Value, null, null, pending);
                prefabs[pair.Key] = go;
                foreach (Pending p in pending.Where(p => p.prefab == null))
                    p.prefab = go;
            }

        int prefabCount = pending.Count;

        if (root["objects"] is JsonObject objectSpecs)
            foreach (KeyValuePair<string, JsonNode> pair in objectSpecs)
                CreateObject(pair.Key, pair.Value, null, null, pending);

        sceneComponents.AddRange(pending.Skip(prefabCount).Select(p => p.component));

        foreach (Pending p in pending)
            Configure(p);

        foreach ((GameObject go, string entry, Component holder) in clicks)
            AddClick(go, entry, holder);

        foreach (GameObject prefab in prefabs.Values)
            Engine.MarkAsset(prefab);
    }

    #region Objects
    private static GameObject CreateObject(string name, JsonNode spec, Transform parent, GameObject prefab, List<Pending> pending)
    {
        if (spec is JsonObject directives)
        {
            if (directives["$name"] is JsonNode newName)
                name = (string)newName;

            // "$parent": an object built earlier holds it; "$wrap": a bare object of that name,
            // made under the usual parent, holds it.
            if (directives["$parent"] is JsonNode holder)
                parent = (FindPath((string)holder) ?? throw new InvalidOperationException("No object '" + holder + "' for " + name)).transform;

            if (directives["$wrap"] is JsonNode wrap)
                parent = CreateObject((string)wrap, null, parent, prefab, pending).transform;
        }

        GameObject go = new GameObject(name);

        if (spec is JsonObject clickable && clickable["$click"] is JsonNode click)
            clicks.Add((go, (string)click, wiring));

        if (parent != null)
        {
            go.transform.parent = parent;
            go.transform.localPosition = Vector3.zero;
        }

        switch (spec)
        {
            case JsonValue value when value.TryGetValue(out string components):
                foreach (string type in components.Split('+', StringSplitOptions.RemoveEmptyEntries))
                    AddComponent(go, type, null, prefab, pending);
                break;

            case JsonArray children:
                for (int i = 0; i < children.Count; i++)
                    CreateObject(name + "[" + i + "]", children[i], go.transform, prefab, pending);
                break;

            case JsonObject obj:
                foreach (KeyValuePair<string, JsonNode> pair in obj)
                {
                    if (pair.Key == "$children")
                    {
                        JsonArray childSpecs = pair.Value.AsArray();
                        for (int i = 0; i < childSpecs.Count; i++)
                            CreateObject(name + "[" + i + "]", childSpecs[i], go.transform, prefab, pending);
                    }
                    else if (pair.Key == "$position")
                    {
                        JsonArray coordinates = pair.Value.AsArray();
                        go.transform.localPosition = new Vector3((float)coordinates[0], (float)coordinates[1], coordinates.Count > 2 ? (float)coordinates[2] : 0);
                    }
                    else if (pair.Key == "$active")
                    {
                        if (!(bool)pair.Value)
                            Hide(go);
                    }
                    else if (!pair.Key.StartsWith("$"))
                        AddComponent(go, pair.Key, pair.Value as JsonObject, prefab, pending);
                }
                break;
        }

        return go;
    }

    private static void Hide(GameObject go)
    {
        go.SetActive(false);
        dialogs.Add(go);
    }

    private static void AddComponent(GameObject go, string typeName, JsonObject values, GameObject prefab, List<Pending> pending)
    {
        Type type = FindType(typeName);
        Component component = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
        declared.Add(component);
        pending.Add(new Pending { component = component, values = values ?? new JsonObject(), prefab = prefab });
    }

    private static Type FindType(string name)
    {
        Type type = game.GetType(name) ?? engine.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
        if (type == null)
            throw new InvalidOperationException("Unknown component type '" + name + "'");
        return type;
    }
    #endregion

    #region Values and references
    private static void Configure(Pending p)
    {
        if (p.component is MonoBehaviour)
        {
            Component outer = wiring;
            wiring = p.component;
            ExpandCounts(p.values, p.component.GetType());
            JsonUtility.Overwrite(p.values, p.component);
            Wire(p.component, p.component.GetType(), p.values, p.component.gameObject, "", p.prefab, false);
            wiring = outer;
        }
        else
            ApplyEngineValues(p.component, p.values);
    }

    /// <summary>A count given for an array of structs means that many default entries.</summary>
    private static void ExpandCounts(JsonObject json, Type type)
    {
        foreach (FieldInfo field in Serialization.SerializedFields(type))
        {
            if (!(json[field.Name] is JsonNode node))
                continue;

            Type fieldType = field.FieldType;
            Type element = fieldType.IsArray ? fieldType.GetElementType() : IsList(fieldType) ? fieldType.GetGenericArguments()[0] : null;

            if (element != null && IsComposite(element))
            {
                if (node is JsonValue count && count.TryGetValue(out int n))
                    json[field.Name] = new JsonArray(Enumerable.Range(0, n).Select(i => (JsonNode)new JsonObject()).ToArray());
                else if (node is JsonArray items)
                    foreach (JsonNode item in items)
                        if (item is JsonObject obj)
                            ExpandCounts(obj, element);
            }
            else if (IsComposite(fieldType) && node is JsonObject obj)
                ExpandCounts(obj, fieldType);
        }
    }

    private static void ApplyEngineValues(Component component, JsonObject values)
    {
        foreach (KeyValuePair<string, JsonNode> pair in values)
        {
            PropertyInfo property = component.GetType().GetProperty(pair.Key);
            FieldInfo field = component.GetType().GetField(pair.Key);
            Type type = property?.PropertyType ?? field?.FieldType;
            if (type == null)
                throw new InvalidOperationException(component.GetType().Name + " has no '" + pair.Key + "'");

            object value = typeof(UnityEngine.Object).IsAssignableFrom(type)
                ? NewAsset(type, (string)pair.Value)
                : JsonUtility.Read(pair.Value, type, null);

            if (property != null)
                property.SetValue(component, value);
            else
                field.SetValue(component, value);
        }
    }

    /// <summary>
    /// Fills the reference fields of target (a component, or a serialized struct or class inside
    /// one), and gives unset serialized strings, arrays, lists and classes Unity's empty defaults.
    /// </summary>
    private static void Wire(object target, Type type, JsonObject json, GameObject owner, string path, GameObject prefab, bool inactive)
    {
        if (json != null && json.TryGetPropertyValue("$inactive", out JsonNode inactiveNode))
            inactive = (bool)inactiveNode;

        // A struct's "$parent" builds its placeholders under that object, e.g. a popup's labels
        // inside the popup.
        if (json != null && json["$parent"] is JsonNode holder)
            owner = FindPath((string)holder) ?? throw new InvalidOperationException("No object '" + holder + "' for " + path);

        foreach (FieldInfo field in Serialization.SerializedFields(type))
        {
            JsonNode node = null;
            bool present = json != null && json.TryGetPropertyValue(field.Name, out node);
            Type fieldType = field.FieldType;
            string name = path + field.Name;

            if (JsonUtility.IsReference(fieldType))
            {
                field.SetValue(target, ResolveField(fieldType, present, node, owner, name, prefab, inactive));
                continue;
            }

            object value = field.GetValue(target);

            if (fieldType == typeof(string))
            {
                if (value == null)
                    field.SetValue(target, string.Empty);
            }
            else if (fieldType.IsArray || IsList(fieldType))
            {
                Type element = fieldType.IsArray ? fieldType.GetElementType() : fieldType.GetGenericArguments()[0];
                if (value == null)
                    value = fieldType.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(fieldType);

                if (IsComposite(element))
                {
                    IList list = (IList)value;
                    JsonArray items = node as JsonArray;
                    for (int i = 0; i < list.Count; i++)
                    {
                        object item = list[i] ?? Activator.CreateInstance(element);
                        Wire(item, element, items != null && i < items.Count ? items[i] as JsonObject : null, owner, name + "[" + i + "].", prefab, inactive);
                        list[i] = item;
                    }
                }
                field.SetValue(target, value);
            }
            else if (IsComposite(fieldType))
            {
                object item = value ?? Activator.CreateInstance(fieldType);
                Wire(item, fieldType, node as JsonObject, owner, name + ".", prefab, inactive);
                field.SetValue(target, item);
            }
        }
    }

    private static bool IsList(Type type)
    {
        return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
    }

    private static bool IsComposite(Type type)
    {
        return !type.IsPrimitive && !type.IsEnum && type != typeof(string) && !typeof(UnityEngine.Object).IsAssignableFrom(type)
            && !(type.Namespace ?? "").StartsWith("UnityEngine") && !(type.Namespace ?? "").StartsWith("System")
            && Serialization.IsSerializableType(type) && !type.IsArray && !IsList(type);
    }

    private static object ResolveField(Type type, bool present, JsonNode node, GameObject owner, string name, GameObject prefab, bool inactive)
    {
        if (!type.IsArray && !IsList(type))
            return Resolve(type, present, node, owner, name, prefab, inactive);

        Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
        List<object> items = new List<object>();

        if (node is JsonArray array)
        {
            for (int i = 0; i < array.Count; i++)
                items.Add(Resolve(element, true, array[i], owner, name + "[" + i + "]", prefab, inactive));
        }
        else if (node is JsonValue count && count.TryGetValue(out int n))
        {
            for (int i = 0; i < n; i++)
                items.Add(Resolve(element, false, null, owner, name + "[" + i + "]", prefab, inactive));
        }

        if (type.IsArray)
        {
            Array result = Array.CreateInstance(element, items.Count);
            for (int i = 0; i < items.Count; i++)
                result.SetValue(items[i], i);
            return result;
        }

        IList list = (IList)Activator.CreateInstance(type);
        foreach (object item in items)
            list.Add(item);
        return list;
    }

    private static object Resolve(Type type, bool present, JsonNode node, GameObject owner, string name, GameObject prefab, bool inactive)
    {
        if (present && node == null)
            return null;

        bool asset = !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type);

        if (node is JsonValue value && value.TryGetValue(out string text))
        {
            if (text.StartsWith("@"))
            {
                if (!prefabs.TryGetValue(text.Substring(1), out GameObject found))
                    throw new InvalidOperationException("No prefab '" + text + "' for " + name);
                return As(found, type);
            }

            if (text.StartsWith("="))
                return As(FindPath(text.Substring(1)) ?? throw new InvalidOperationException("No object '" + text + "' for " + name), type);

            if (asset)
                return NewAsset(type, text);
        }
        else if (asset)
            return NewAsset(type, name);

        if (!present && type.Assembly == game && typeof(MonoBehaviour).IsAssignableFrom(type))
        {
            Component found = prefab?.GetComponentsInChildren<Component>(true).FirstOrDefault(c => type.IsInstanceOfType(c) && declared.Contains(c))
                ?? sceneComponents.FirstOrDefault(c => type.IsInstanceOfType(c) && declared.Contains(c));
            if (found != null)
                return found;
        }

        // A blank placeholder child built from the spec, with the component the field asks for.
        List<Pending> pending = new List<Pending>();
        GameObject go = CreateObject(name, node, owner.transform, prefab, pending);

        if (inactive && go.activeSelf && type == typeof(GameObject))
            Hide(go);

        if (typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type) && go.GetComponent(type) == null)
            pending.Add(new Pending { component = go.AddComponent(type), values = new JsonObject(), prefab = prefab });

        if (prefab == null)
            sceneComponents.AddRange(pending.Select(p => p.component));

        foreach (Pending p in pending)
            Configure(p);

        return As(go, type);
    }

    /// <summary>
    /// An Inspector On Click entry: "Method[:argument]" of the component whose field holds this
    /// button, or "Type.Method[:argument]" of that type's component in the same prefab, else in the scene.
    /// </summary>
    private static void AddClick(GameObject go, string entry, Component holder)
    {
        string[] parts = entry.Split(':', 2);
        UnityEngine.Events.UnityEvent onClick = go.GetComponent<UnityEngine.UI.Button>()?.onClick ?? go.GetComponent<GUIButton>()?.onClicked
            ?? go.AddComponent<UnityEngine.UI.Button>().onClick;

        int dot = parts[0].LastIndexOf('.');
        Component target = holder;
        if (dot >= 0)
        {
            Type type = FindType(parts[0].Substring(0, dot));
            Transform root = go.transform;
            while (root.parent != null)
                root = root.parent;
            GameObject prefab = prefabs.Values.FirstOrDefault(p => p == root.gameObject);
            target = prefab?.GetComponentsInChildren<Component>(true).FirstOrDefault(type.IsInstanceOfType)
                ?? sceneComponents.FirstOrDefault(c => type.IsInstanceOfType(c) && declared.Contains(c))
                ?? throw new InvalidOperationException("No " + type.Name + " for the click of " + go.name);
        }

        string name = parts[0].Substring(dot + 1);
        MethodInfo method = target?.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parts.Length - 1)
            ?? throw new InvalidOperationException((target?.GetType().Name ?? go.name) + " has no public " + entry);

        object argument = parts.Length > 1 ? Argument(parts[1], method.GetParameters()[0].ParameterType) : null;
        onClick.AddPersistentListener(target, name, argument);
    }

    /// <summary>A call's argument from its text; an object argument is a scene path, as an On Click entry holds one.</summary>
    public static object Argument(string text, Type type)
    {
        if (type.IsEnum)
            return Enum.Parse(type, text);
        if (type == typeof(string))
            return text;
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            GameObject go = FindPath(text) ?? throw new InvalidOperationException("no object '" + text + "'");
            return type == typeof(GameObject) ? go : go.GetComponent(type) ?? throw new InvalidOperationException(text + " has no " + type.Name);
        }
        return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static object As(GameObject go, Type type)
    {
        if (type == typeof(GameObject))
            return go;
        if (typeof(Transform).IsAssignableFrom(type))
            return go.transform;
        return go.GetComponent(type) ?? throw new InvalidOperationException(go.name + " has no " + type.Name);
    }

    private static UnityEngine.Object NewAsset(Type type, string name)
    {
        UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
        asset.name = name;
        return asset;
    }

    /// <summary>An object of this scene by its path of names from a root, e.g. "Graphic/popup.overlay".</summary>
    public static GameObject FindPath(string path)
    {
        string[] names = path.Split('/');
        GameObject go = Engine.Objects.FirstOrDefault(o => o.transform.parent == null && o.name == names[0]);

        for (int i = 1; go != null && i < names.Length; i++)
            go = go.transform.Cast<Transform>().FirstOrDefault(t => t.gameObject.name == names[i])?.gameObject;

        return go;
    }

    /// <summary>The path of names from the object's root.</summary>
    public static string PathOf(GameObject go)
    {
        string path = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent)
            path = t.gameObject.name + "/" + path;
        return path;
    }
    #endregion
}
