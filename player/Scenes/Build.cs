// Helpers for the scene builders: objects, UI pieces, prefabs and blank art, made as a scene file would
// hold them. A builder registered through Register makes its root objects under an inactive holder and
// they all go live together when it returns, so fields are wired before Awake and OnEnable run and every
// object of the scene is there for them, as when Unity loads a scene. Prefabs are kept inactive under
// one hidden DontDestroyOnLoad root named "Prefabs", like assets that live for the whole run.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Build
{
    static Transform s_Staging;
    static GameObject s_Prefabs;

    public static void Register(string sceneName, Action builder)
    {
        SceneManager.RegisterScene(sceneName, () => Stage(builder));
    }

    static void Stage(Action builder)
    {
        GameObject holder = new GameObject("(loading)");
        holder.SetActive(false);
        Transform previous = s_Staging;
        s_Staging = holder.transform;
        try
        {
            builder();
        }
        finally
        {
            s_Staging = previous;
            List<Transform> roots = new List<Transform>(holder.transform.m_Children);
            foreach (Transform root in roots)
            {
                root.SetParentRaw(previous);
            }
            UnityEngine.Object.DestroyImmediate(holder);
            foreach (Transform root in roots)
            {
                if (root.gameObject.activeInHierarchy)
                {
                    Lifecycle.Activate(root.gameObject);
                }
            }
        }
    }

    // An object under parent (a scene root when null) with the given components.
    public static GameObject Go(string name, Transform parent = null, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent != null ? parent : s_Staging, false);
        AddAll(go, components);
        return go;
    }

    // A UI object: a RectTransform first, then the components.
    public static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent != null ? parent : s_Staging, false);
        ((RectTransform)go.transform).anchoredPosition = Vector2.zero;
        AddAll(go, components);
        return go;
    }

    static void AddAll(GameObject go, Type[] components)
    {
        if (components == null)
        {
            return;
        }
        foreach (Type t in components)
        {
            if (t == typeof(RectTransform) && go.transform is RectTransform)
            {
                continue;
            }
            go.AddComponent(t);
        }
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        return go.AddComponent<T>();
    }

    // A screen-space overlay canvas filling the screen, as a root object.
    public static Canvas Canvas(string name)
    {
        GameObject go = Ui(name, null, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        Stretch(go.transform);
        Canvas canvas = go.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        return canvas;
    }

    // The orthographic main camera at that position and the event system, as every scene holds them.
    public static Camera MainCamera(Vector3 position)
    {
        GameObject go = Go("Main Camera", null, typeof(Camera));
        go.tag = "MainCamera";
        Camera camera = go.GetComponent<Camera>();
        camera.orthographic = true;
        go.transform.position = position;
        Go("EventSystem", null, typeof(EventSystem));
        return camera;
    }

    // Anchors a UI object to fill its parent.
    public static Transform Stretch(Transform t)
    {
        RectTransform rt = (RectTransform)t;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
        return t;
    }

    // The scene's transition wipe under the canvas (filling it when stretch is set): a TransitionView
    // fading its CanvasGroup and colouring its Image.
    public static TransitionView Wipe(Transform canvas, bool stretch = true)
    {
        GameObject go = Ui("Transition", canvas, typeof(CanvasGroup), typeof(Image), typeof(TransitionView));
        if (stretch)
        {
            Stretch(go.transform);
        }
        TransitionView transition = go.GetComponent<TransitionView>();
        transition.canvasGroup = go.GetComponent<CanvasGroup>();
        transition.image = go.GetComponent<Image>();
        return transition;
    }

    // A PauseAlertDialog on its own CanvasGroup, its window (a child of that name) as dialogTransform.
    public static PauseAlertDialog Dialog(string name, Transform parent, string window)
    {
        GameObject go = Ui(name, parent, typeof(CanvasGroup), typeof(PauseAlertDialog));
        PauseAlertDialog dialog = go.GetComponent<PauseAlertDialog>();
        dialog.canvasGroup = go.GetComponent<CanvasGroup>();
        dialog.dialogTransform = Ui(window, go.transform).transform;
        return dialog;
    }

    // Image + Button (the image as its target graphic) and, with a label, a child "Text".
    public static Button Button(string name, Transform parent, string label = null)
    {
        GameObject go = Ui(name, parent, typeof(Image), typeof(Button));
        Button button = go.GetComponent<Button>();
        button.targetGraphic = go.GetComponent<Image>();
        if (label != null)
        {
            Text("Text", go.transform, label);
        }
        return button;
    }

    // A button captioned with its name that runs onClick.
    public static Button Button(string name, Transform parent, UnityAction onClick)
    {
        Button button = Button(name, parent, name);
        button.onClick.AddListener(onClick);
        return button;
    }

    public static TextMeshProUGUI Tmp(string name, Transform parent)
    {
        return Ui(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
    }

    public static Text Text(string name, Transform parent, string text = "")
    {
        Text t = Ui(name, parent, typeof(Text)).GetComponent<Text>();
        t.text = text;
        return t;
    }

    // A summary row under parent: its label (name + "Label", showing caption) and its value (name +
    // valueSuffix), which it returns.
    public static Text SummaryRow(Transform parent, string name, string caption, out Text label, string valueSuffix = "Value")
    {
        label = Text(name + "Label", parent, caption);
        return Text(name + valueSuffix, parent);
    }

    public static Image Image(string name, Transform parent)
    {
        return Ui(name, parent, typeof(Image)).GetComponent<Image>();
    }

    // A prefab: built under the inactive "Prefabs" root, so it never wakes; its instances do. Pass
    // typeof(RectTransform) for a UI prefab. Children go under prefab.transform with Go/Ui.
    public static GameObject Prefab(string name, params Type[] components)
    {
        if (s_Prefabs == null)
        {
            s_Prefabs = new GameObject("Prefabs");
            s_Prefabs.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(s_Prefabs);
        }
        GameObject go = new GameObject(name);
        if (components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            go.AddComponent<RectTransform>();
        }
        go.transform.SetParent(s_Prefabs.transform, false);
        RectTransform rt = go.transform as RectTransform;
        if (rt != null)
        {
            rt.anchoredPosition = Vector2.zero;
        }
        AddAll(go, components);
        return go;
    }

    // A one-page help overlay (an InstructionsView over a paged scroll view): the page's title, body and
    // button, which hides the help.
    public static InstructionsView Help(Transform parent, FTUEAudioModel audioModel, string title, string body, string button)
    {
        GameObject go = Ui("Help", parent, typeof(CanvasGroup), typeof(InstructionsView));
        InstructionsView help = go.GetComponent<InstructionsView>();
        help.audioModel = audioModel;
        help.scrollView = Ui("Pages", go.transform, typeof(PagedScrollView)).GetComponent<PagedScrollView>();
        help.scrollView.content = (RectTransform)Ui("Content", help.scrollView.transform).transform;
        InstructionPage page = Ui("Page", help.scrollView.content, typeof(InstructionPage)).GetComponent<InstructionPage>();
        page.title = Text("Title", page.transform, title);
        page.body = Text("Body", page.transform, body);
        page.button = Button("Done", page.transform, button);
        page.button.gameObject.AddComponent<CanvasGroup>();
        page.button.onClick.AddListener(help.hideInstructions);
        help.pages = new InstructionPage[] { page };
        return help;
    }

    // A prefab of the streak pop-up (BackgammonStreakView) with its streak, subtext and value labels.
    public static BackgammonStreakView StreakPrefab(string name)
    {
        BackgammonStreakView streak = Prefab(name, typeof(RectTransform), typeof(BackgammonStreakView)).GetComponent<BackgammonStreakView>();
        streak.streakLabel = Tmp("Streak", streak.transform);
        streak.subtextLabel = Tmp("Subtext", streak.transform);
        streak.valueLabel = Tmp("Value", streak.transform);
        return streak;
    }

    public static Sprite BlankSprite(string name)
    {
        Sprite sprite = new Sprite();
        sprite.name = name;
        return sprite;
    }

    // An AudioSource holding a blank clip of that name, played only when the game plays it.
    public static AudioSource Audio(GameObject owner, string clipName)
    {
        AudioSource source = owner.AddComponent<AudioSource>();
        AudioClip clip = new AudioClip();
        clip.name = clipName;
        source.clip = clip;
        source.playOnAwake = false;
        return source;
    }
}
