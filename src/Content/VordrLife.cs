/*
 * Sets up Vordr when he spawns and keeps him looking right while he exists. Awake names him,
 * forces his scale from Vordr.BodyScale and does a first pass of hiding renderers. Start binds him
 * once to the borrowed skeleton, keeps every animator running, lights the hearth and tidies again
 * now that his own parts may show. Update repeats the tidy every 1.5 seconds so renderers that
 * appear later are hidden too. Blaze may come before or after the hearth exists, and the _blaze
 * flag carries it across to Kindle.
 */
using UnityEngine;

namespace CysaRa.Content;
/// <summary>
/// This is what Vordr is while he is walking around: his name, his size, the
/// abomination's skeleton he wears, and the hearth in his chest.
/// </summary>
internal sealed class VordrLife : MonoBehaviour
{
    private Character _character;
    /// <summary>
    /// Time.time at which Update may tidy again.
    /// </summary>
    private float _nextTidy;
    /// <summary>
    /// Running total of renderers hidden, used only for logging; restored ones are never
    /// subtracted.
    /// </summary>
    private int _hidden;
    /// <summary>
    /// True only after a successful Retarget; Tidy keeps his own Tag-named parts visible only while
    /// this holds.
    /// </summary>
    private bool _bound;
    /// <summary>
    /// Set on the first Bind attempt so a failed or throwing bind is never retried.
    /// </summary>
    private bool _tried;
    private bool _said;
    /// <summary>
    /// Stays set once Blaze runs, so a Kindle that runs later still flares.
    /// </summary>
    private bool _blaze;
    private Light _hearth;

    // Only the vertices of his ember growth below this height are used to find
    // where his hearth sits.
    private const float Ember = 3.4f;

    private void Awake()
    {
        _character = GetComponent<Character>();
        if (_character != null) _character.m_name = Loc.Token("vordr_name");

        float scale = Vordr.BodyScale;
        // Only the x axis is compared, and any difference over 0.001 resets all three axes, e.g. x
        // 1.0 against a setting of 1.2 becomes (1.2, 1.2, 1.2).
        if (Mathf.Abs(transform.localScale.x - scale) > 0.001f)
        {
            Plugin.Detail("Vordr stood up at " + transform.localScale.x.ToString("0.000") +
                         " but the setting asks for " + scale.ToString("0.000") +
                         ", so it is set here where nothing can undo it.");
            transform.localScale = Vector3.one * scale;
        }

        // _bound is still false here, so only renderers under VordrBody stay visible and his
        // Tag-named parts are hidden until the bind succeeds.
        Tidy();
    }

    private void Start()
    {
        Bind();
    }

    /// <summary>
    /// Give Vordr the abomination's skeleton to wear, once. If that cannot be done
    /// he keeps his own rig and stands stiff.
    /// </summary>
    private void Bind()
    {
        if (_bound || _tried) return;
        _tried = true;

        Transform skinParent = transform.Find("VordrBody");
        if (skinParent == null)
        {
            skinParent = Vordr.Dress(gameObject);
        }
        if (skinParent == null)
        {
            Plugin.Log.LogWarning("Vordr has no VordrBody to rebind, so the abomination " +
                                  "underneath would show. His own parts are hidden instead and he will look " +
                                  "like nothing at all. Nothing else is affected.");
            // Returning here leaves _bound false, so Tidy keeps hiding his Tag-named parts and
            // nothing is lit.
            return;
        }

        string reason = "";
        try
        {
            _bound = VordrBind.Retarget(gameObject, skinParent.gameObject, out reason);
        }
        catch (System.Exception e)
        {
            _bound = false;
            Plugin.Log.LogWarning("Vordr could not borrow the abomination's skeleton because it threw: " +
                                  e.GetType().Name + " " + e.Message + ". He keeps his own rig and will look " +
                                  "stiff. Nothing else is affected.");
            return;
        }

        if (!_bound)
        {
            Plugin.Log.LogWarning("Vordr could not borrow the abomination's skeleton (" + reason +
                                  "), so he keeps his own rig and will stand stiff while he moves.");
            return;
        }

        Plugin.Log.LogInfo("Vordr wears the abomination's own skeleton now: " + reason);

        // A culled animator leaves the mesh frozen, so every animator under him is
        // told to keep animating.
        int told = 0;
        foreach (Animator a in GetComponentsInChildren<Animator>(true))
        {
            // Already-AlwaysAnimate animators are skipped, so the count covers only those changed
            // here.
            if (a == null || a.cullingMode == AnimatorCullingMode.AlwaysAnimate) continue;
            a.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            told++;
        }
        Plugin.Log.LogInfo("Vordr weights: " + VordrBind.Weights(gameObject) +
                         " Told " + told + " animator(s) to keep animating with the " +
                         "abomination's own body hidden.");

        // Kindle runs before the second Tidy, and that Tidy, now with _bound true, brings his
        // Tag-named renderers such as the ember back into view.
        Kindle();
        Tidy();
    }

    /// <summary>
    /// A little orange point light in his chest, placed at the centre of his ember.
    /// </summary>
    private void Kindle()
    {
        Transform ember = transform.Find(VordrBind.Tag + "EmberGrowth");
        SkinnedMeshRenderer growth = ember != null ? ember.GetComponent<SkinnedMeshRenderer>() : null;
        if (growth == null || growth.sharedMesh == null || growth.bones == null)
        {
            Plugin.Detail("Vordr has no ember to light.");
            return;
        }

        Vector3[] verts = growth.sharedMesh.vertices;
        Vector3 sum = Vector3.zero;
        int n = 0;
        for (int i = 0; i < verts.Length; i++)
        {
            // Written as a negation so NaN heights are also skipped; only vertices with mesh-space
            // y below 3.4 count.
            if (!(verts[i].y < Ember)) continue;
            sum += verts[i];
            n++;
        }
        // With no low vertices no light is made, _hearth stays null, and Flare later only
        // brightens the ember material.
        if (n == 0) { if (_blaze) Flare(); return; }
        Vector3 centre = sum / n;   // mesh space

        // Parented to his own spine, so his hearth rides him instead of standing
        // where he last was.
        Transform spine = null;
        foreach (Transform t in growth.bones)
            if (t != null && t.name == "spine1") { spine = t; break; }

        GameObject go = new GameObject(VordrBind.Tag + "Hearth");
        go.transform.SetParent(spine != null ? spine : transform, false);
        // SetParent(false) put it at the spine's origin, so the centre of the
        // vertices is what moves it into place.
        go.transform.position = transform.TransformPoint(centre);

        Light hearth = FxCalm.Calm(go.AddComponent<Light>());
        hearth.type = LightType.Point;
        hearth.color = new Color(1f, 0.55f, 0.22f, 1f);
        // The range scales with his size; at scale 1.5 it reaches 15.
        hearth.range = 10f * transform.localScale.x;
        hearth.intensity = 1.8f;
        hearth.shadows = LightShadows.None;
        _hearth = hearth;
        Plugin.Detail("Vordr's hearth is lit in his chest.");

        // Blaze may have been called before the hearth existed.
        if (_blaze) Flare();
    }

    internal void Blaze()
    {
        // Blaze acts only once, and Kindle runs only once through Bind, so Flare runs at most once
        // and the emission boost never compounds.
        if (_blaze) return;
        _blaze = true;
        // Called before the bind pass, in which case Kindle reads it when it runs.
        if (_hearth != null || _bound) Flare();
    }

    private void Flare()
    {
        if (_hearth != null)
        {
            _hearth.color = new Color(1f, 0.62f, 0.28f, 1f);
            // At scale 1.5 the range doubles from 15 to 20 × 1.5 = 30.
            _hearth.range = 20f * transform.localScale.x;
            _hearth.intensity = 5f;
        }

        // Only his ember.
        Renderer r = transform.Find(VordrBind.Tag + "EmberGrowth") != null
            ? transform.Find(VordrBind.Tag + "EmberGrowth").GetComponent<Renderer>() : null;
        // Without an ember renderer only the light changes.
        if (r == null) return;

        // The emission has to be switched on here: the keyword and the colour.
        foreach (Material m in OwnedLooks.On(gameObject).Own(r))
        {
            if (m == null || !m.HasProperty("_EmissionColor")) continue;
            m.EnableKeyword("_EMISSION");
            // The current emission is multiplied, so (0.2, 0.1, 0) becomes (0.7, 0.35, 0); another
            // call would multiply again.
            m.SetColor("_EmissionColor", m.GetColor("_EmissionColor") * 3.5f);
        }
        Plugin.Detail("Vordr's ember burns bright now.");
    }

    private void Tidy()
    {
        Transform body = transform.Find("VordrBody");
        int hid = 0;
        int restored = 0;
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            if (r == null) continue;
            // A renderer stays visible if it sits under VordrBody, or if the bind succeeded and
            // its name starts with the Tag. Every other renderer is hidden, including anything the
            // abomination holds.
            if ((body != null && r.transform.IsChildOf(body))
                || (_bound && r.gameObject.name.StartsWith(VordrBind.Tag, System.StringComparison.Ordinal)))
            {
                // Turns back on visible-class renderers that an earlier pass hid, such as his
                // parts from before the bind.
                if (r.forceRenderingOff)
                {
                    r.forceRenderingOff = false;
                    restored++;
                }
                continue;
            }
            if (!r.forceRenderingOff)
            {
                r.forceRenderingOff = true;
                hid++;
            }
        }
        if (hid > 0 || restored > 0)
        {
            _hidden += hid;
            Plugin.Detail("Vordr: hid " + hid + " more of the abomination's own parts, including " +
                        "whatever it was holding, and brought " + restored + " of his own back out, " +
                        _hidden + " hidden in all.");
        }
    }

    private void Update()
    {
        long detailStart = Timing.Begin();
        try
        {
            // Without a Character nothing is tidied, ever.
            if (_character == null) return;
            if (Time.time < _nextTidy) return;
            _nextTidy = Time.time + 1.5f;
            Tidy();
            // The ownership line is logged once, and only after a successful bind.
            if (_said || !_bound) return;
            ZNetView nview = GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
            _said = true;
            Plugin.Detail("Vordr of the Reeds is standing here and this machine owns him.");
        }
        finally { Timing.Add(UpdateTiming, detailStart); }
    }

    /// <summary>
    /// Registered once and shared by every VordrLife instance.
    /// </summary>
    private static readonly int UpdateTiming = Timing.Part("VordrLife.Update, every one of them");
}
