/*
 * Static access point, through a single instance stored in Awake, for world-anchored UI:
 * short-lived floating texts, colonist name tags and thought bubbles. Each is cloned from an
 * inactive template in the scene and then activated. The static helpers do nothing, or return
 * null, until Awake has run. Texts tied to an object are throttled, so one object cannot start a
 * second text within 0.7 seconds of unscaled time. Each frame, name tags are shown only in the
 * people-related game modes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class FloatingTextManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. It stays null until then, and the static methods check for this.
    /// </summary>
    static FloatingTextManager Instance;

    public FloatingText staticTemplate;
    public FloatingText ascendingTemplate;
    public GameObject colonistNameTemplate;
    public GameObject colonistNameParent;
    public GameObject thoughtBubbleTemplate;
    public GameObject thoughtBubbleParent;

    /// <summary>
    /// Objects that recently got a text, each paired with the unscaled time it was shown.
    /// ShowTextImpl uses this to throttle.
    /// </summary>
    private List<Pair<ITransformObject, float>> transformObjectTimes = new List<Pair<ITransformObject, float>>();

    private void Awake()
    {
        // The templates are hidden so they don't show up themselves; only the clones are
        // activated.
        staticTemplate.gameObject.SetActive(false);
        ascendingTemplate.gameObject.SetActive(false);
        colonistNameTemplate.SetActive(false);
        thoughtBubbleTemplate.SetActive(false);

        Instance = this;
    }

    public static GameObject CreateFloatingNameInstance()
    {
        if (Instance == null)
            return null;

        GameObject floatingName = GameObject.Instantiate(Instance.colonistNameTemplate, Instance.colonistNameParent.transform);
        floatingName.SetActive(true);
        return floatingName;
    }

    public static ThoughtBubble CreateThoughtBubble()
    {
        if (Instance == null)
            return null;

        GameObject thoughtBubbleObj = GameObject.Instantiate(Instance.thoughtBubbleTemplate, Instance.thoughtBubbleParent.transform);
        thoughtBubbleObj.SetActive(true);
        return thoughtBubbleObj.GetComponent<ThoughtBubble>();
    }

    private void Update()
    {
        // The whole name-tag parent is turned on only in People or PeopleGroup mode, so every name
        // tag hides together otherwise.
        colonistNameParent.SetActive(GameState.Instance.gameMode == GameMode.People || GameState.Instance.gameMode == GameMode.PeopleGroup);
    }

    private void ShowTextImpl(string message, ITransformObject trackObject, float time, Vector3 offset, Color color, FloatingTextTemplate templateType)
    {
        // Entries older than 0.7 s are dropped first. If the object still has an entry, the new
        // text is skipped. For example, a text at t=10.0 blocks another for the same object until
        // just after t=10.7.
        transformObjectTimes.RemoveAll(x => Time.unscaledTime - x.second > 0.7f);
        if (transformObjectTimes.Any(x => x.first == trackObject))
            return;

        FloatingText floatingText = SetupFloatingText(templateType);
        floatingText.Init(message, trackObject, time, offset, color);
        transformObjectTimes.Add(new Pair<ITransformObject, float>(trackObject, Time.unscaledTime));
    }

    /// <summary>
    /// Texts placed on a fixed point are not throttled.
    /// </summary>
    private void ShowTextImpl(string message, Vector3 point, float time, Vector3 offset, Color color, FloatingTextTemplate templateType)
    {
        FloatingText floatingText = SetupFloatingText(templateType);
        floatingText.Init(message, point, time, offset, color);
    }

    private FloatingText SetupFloatingText(FloatingTextTemplate templateType)
    {
        GameObject templateObject = null;
        switch (templateType)
        {
            case FloatingTextTemplate.Static:
                templateObject = staticTemplate.gameObject;
                break;
            case FloatingTextTemplate.Ascending:
                templateObject = ascendingTemplate.gameObject;
                break;
            // Any other template value falls back to the static template.
            default:
                templateObject = staticTemplate.gameObject;
                break;
        }

        GameObject instance = GameObject.Instantiate(templateObject);
        // With false, the clone keeps its local layout values instead of being changed to keep its
        // world position under this manager.
        instance.transform.SetParent(this.transform, false);
        instance.SetActive(true);

        return instance.GetComponent<FloatingText>();
    }

    public static void ShowText(string message, ITransformObject trackObject, float time, Vector3 offset, Color color, FloatingTextTemplate templateType = FloatingTextTemplate.Static)
    {
        if (Instance != null)
            Instance.ShowTextImpl(message, trackObject, time, offset, color, templateType);
    }

    public static void ShowText(string message, Vector3 point, float time, Vector3 offset, Color color, FloatingTextTemplate templateType = FloatingTextTemplate.Static)
    {
        if (Instance != null)
            Instance.ShowTextImpl(message, point, time, offset, color, templateType);
    }
}
