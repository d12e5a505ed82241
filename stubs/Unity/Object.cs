// Stand-in for the Unity engine's objects: Object (with Instantiate and Destroy), GameObject,
// Component, Behaviour, MonoBehaviour and ScriptableObject. Instantiate copies the hierarchy and
// each component's fields, pointing references inside the copy at the copy, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string nameValue;
        // A component's name is its GameObject's.
        public string name
        {
            get => this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : nameValue;
            set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value; else nameValue = value; }
        }
        internal bool destroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Instantiate(original);
            GameObject go = copy as GameObject ?? (copy as Component)?.gameObject;
            if (go) { go.transform.position = position; go.transform.rotation = rotation; }
            return copy;
        }

        static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component c)
            {
                var go = (GameObject)Instantiate(c.gameObject, parent, worldPositionStays);
                return go.GetComponents<Component>()[Array.IndexOf(c.gameObject.GetComponents<Component>(), c)];
            }
            if (original is GameObject g)
            {
                var map = new Dictionary<Object, Object>();
                var copy = Cloner.CopyHierarchy(g, map);
                Cloner.CopyFields(map);
                copy.name = g.name + "(Clone)";
                copy.transform.SetParent(parent, worldPositionStays);
                if (parent == null)
                {
                    copy.transform.localPosition = g.transform.position;
                    copy.transform.localRotation = g.transform.rotation;
                }
                Engine.Activated(copy);
                return copy;
            }
            // An asset (material, mesh, scriptable object): a shallow copy of its fields.
            var clone = (Object)Cloner.MemberwiseCopy(original);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        public static void Destroy(Object o) { if (o) Engine.DestroyAtFrameEnd(o); }
        public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);
        /// <summary>
        /// The body is empty, so nothing changes here, while Unity keeps the object alive when a
        /// new scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static T FindObjectOfType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t)
        {
            var so = (ScriptableObject)Activator.CreateInstance(t, true);
            so.name = "";
            return so;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        public int layer;
        /// <summary>
        /// The tag is a plain field that takes any string, while Unity throws when it is set to a
        /// tag that is not defined.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            Add(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.Register(this);
            foreach (var t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (!was && activeInHierarchy) Engine.Activated(this);
            else if (was && !activeInHierarchy) Engine.Deactivated(this);
        }

        internal Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = Add((Component)Activator.CreateInstance(t, true));
            if (typeof(Collider).IsAssignableFrom(t)) Physics.colliders.Add((Collider)c);
            if (activeInHierarchy) Engine.Activated(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => components.FirstOrDefault(c => c && t.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => c && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        /// <summary>
        /// Only the whole name is compared, while Unity treats a name containing '/' as a path and
        /// walks the hierarchy along it.
        /// </summary>
        public static GameObject Find(string name) => Engine.Live<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public bool CompareTag(string t) => gameObject.tag == t;
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (gameObject != null && gameObject.activeInHierarchy) Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    // Instantiate's copy: the hierarchy first, then every field, references inside it pointed at the copy.
    static class Cloner
    {
        static readonly Func<object, object> memberwise = (Func<object, object>)Delegate.CreateDelegate(typeof(Func<object, object>),
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic));

        public static object MemberwiseCopy(object o) => memberwise(o);

        public static GameObject CopyHierarchy(GameObject g, Dictionary<Object, Object> map)
        {
            var copy = (GameObject)MemberwiseCopy(g);
            typeof(GameObject).GetField("components", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, new List<Component>());
            map[g] = copy;
            foreach (var c in g.components)
            {
                if (!c) continue;
                var cc = (Component)MemberwiseCopy(c);
                copy.components.Add(cc);
                map[c] = cc;
                if (cc is Collider col) Physics.colliders.Add(col);
            }
            var t = copy.transform;
            t.children = new List<Transform>();
            foreach (var child in g.transform.children)
            {
                var cg = CopyHierarchy(child.gameObject, map);
                cg.transform.parentValue = t;
                t.children.Add(cg.transform);
            }
            Engine.Register(copy);
            return copy;
        }

        public static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var pair in map.ToList())
            {
                var copy = pair.Value;
                if (copy is Component cc) cc.gameObject = (GameObject)map[((Component)pair.Key).gameObject];
                if (copy is Transform) continue;
                for (var type = copy.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.FieldType == typeof(GameObject) && f.Name == "<gameObject>k__BackingField") continue;
                        if (f.Name == "components") continue;
                        f.SetValue(copy, Copy(f.GetValue(copy), map));
                    }
            }
        }

        // Unity objects inside the copy are remapped; arrays, lists, structs and serializable
        // classes are copied deeply; everything else is shared.
        static object Copy(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                for (int i = 0; i < na.Length; i++) na.SetValue(Copy(na.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(Copy(e, map));
                return nl;
            }
            if (t.IsValueType || t.IsSerializable && !(v is IEnumerable))
            {
                var n = t.IsValueType ? v : MemberwiseCopy(v);
                if (t.Namespace == "System") return n;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsPrimitive) f.SetValue(n, Copy(f.GetValue(n), map));
                return n;
            }
            return v;
        }
    }
}
