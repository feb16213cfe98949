using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// Scene and prefab parts (engine data) assembled as the engine would give them; no logic of the game's own.
static class Parts
{
    static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type> {
        { typeof(TMP_Text), typeof(TextMeshProUGUI) }, { typeof(Graphic), typeof(Image) }, { typeof(Collider), typeof(BoxCollider) } };

    /// A root built inactive, so that its objects' fields are set before they wake.
    public static GameObject Root(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        return go;
    }

    public static GameObject Node(string name, Component parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        foreach (Type t in components) Fill(go.AddComponent(t));
        return go;
    }

    public static T Add<T>(string name, Component parent) where T : Component => Node(name, parent, typeof(T)).GetComponent<T>();

    /// A menu under a canvas: its canvas group, its switchable menu by that name and its logic.
    public static T Menu<T>(string name, Component canvas) where T : Component
    {
        GameObject menu = Node(name, canvas, typeof(CanvasGroup), typeof(SwitchableMenu));
        menu.GetComponent<SwitchableMenu>().MenuName = name;
        return (T)Fill(menu.AddComponent<T>());
    }

    /// A canvas with the menu switch that opens the first menu.
    public static GameObject Canvas(string first, Component parent)
    {
        GameObject canvas = Node("Canvas", parent, typeof(Canvas), typeof(MenuSwitch));
        canvas.GetComponent<MenuSwitch>().FirstMenu = first;
        return canvas;
    }

    /// Every unset serialized field holding an engine part (object, transform, text, image, button, dropdown...) gets an
    /// object of its own in a row below, as the scene gives it; game components and art are left to the test.
    public static Component Fill(Component c)
    {
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.GetValue(c) is UnityEngine.Object o && o != null) continue;
                if (ft.IsArray && f.GetValue(c) == null) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                if (ft != typeof(GameObject) && !(typeof(Component).IsAssignableFrom(ft) && (ft.Namespace ?? "").Split('.')[0] is "UnityEngine" or "TMPro")) continue;
                GameObject part = Node(f.Name, Node(f.Name + " Row", c).transform);
                f.SetValue(c, ft == typeof(GameObject) ? part : typeof(Transform).IsAssignableFrom(ft) ? part.transform
                    : part.AddComponent(Concrete.TryGetValue(ft, out Type k) ? k : ft));
            }
        return c;
    }

    public static Sprite Art(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    public static void BootToMainMenu()
    {
        BootScene.Load();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && !CachedResources.IsLoading));
    }
}
