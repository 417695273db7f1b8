/*
 * Draws the skill tree as a chart you can pan and zoom, on an overlay the size of the screen, and
 * turns mouse, keyboard and controller input into take, path, refund, start, reset and plan
 * requests sent through GreatTree. Open reads the view size and calls Build, which creates the
 * layered canvases, the road and dot meshes, the icons and the captions once per tree definition.
 * Tick then runs every frame: it rebuilds on a new definition and recolours on a new ViewVersion,
 * then runs Steer, Place and Hover in that order. Colour refills the custom Lines and Dots meshes
 * from the held, plan and search sets, while Place moves the unscaled captions so they follow the
 * scaled chart. All state is static and shared; Close destroys the panel and clears every cache,
 * but the zoom and the search query carry over to the next Open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Text = UnityEngine.UI.Text;

namespace CysaRa.Content
{
    /// <summary>
    /// The Great Tree as a map: one chart you fly over, every district tinted,
    /// every lane drawn, and every town shown dark, open, or lit.
    /// </summary>
    /// <remarks>
    /// <para>
    /// It is an overlay over the normal camera and nothing else. Opening it,
    /// zooming, panning and clicking never move the player.
    /// </para>
    /// <para>
    /// The lines and dots are meshes, and the captions are built once and
    /// shown or hidden by zoom range instead of being rebuilt every frame.
    /// </para>
    /// </remarks>
    internal static class GreatTreeMap
    {
        /// <summary>
        /// Height of the top band in view pixels. MouseInView, the tip clamp and the note card all
        /// subtract it, so the usable chart area never includes the header.
        /// </summary>
        private const float HeaderHeight = 66f;
        /// <summary>
        /// Height of the bottom band. Subtracted the same way from the bottom of the chart area and
        /// used to place the footer buttons and the detail card.
        /// </summary>
        private const float FooterHeight = 56f;
        /// <summary>
        /// Upper zoom bound, applied by FlyTo, ZoomAround and the wheel goal. The lower bound is
        /// _minZoom, which Build computes for each view size.
        /// </summary>
        private const float MaxZoom = 1.9f;

        /// <summary>
        /// Root of the whole overlay. Whether it is null is the open flag read by IsOpen, Open,
        /// Tick and Close, and Close nulls it at once together with every reference below.
        /// </summary>
        private static GameObject _panel;
        private static RectTransform _view;
        /// <summary>
        /// The chart layer. Its localScale is the zoom and its anchoredPosition is the pan, so
        /// everything parented to it is placed in chart units around the tree's centre.
        /// </summary>
        private static RectTransform _content;
        /// <summary>
        /// Captions sit on this layer without scaling, so their text keeps one pixel size at every
        /// zoom. Place converts each caption's chart point into a position on this layer.
        /// </summary>
        private static RectTransform _labelLayer;
        /// <summary>
        /// Top layer for the controller cross, the tip, the note and the detail card. It is the
        /// only layer that Build gives a GraphicRaycaster of its own.
        /// </summary>
        private static RectTransform _overlay;
        /// <summary>
        /// Parent of the header and footer that Frame tears down and rebuilds whenever the numbers
        /// or buttons change.
        /// </summary>
        private static GameObject _frame;
        private static GameObject _detail;
        private static GameObject _tip;
        private static GameObject _note;
        private static GameObject _cross;

        /// <summary>
        /// Untaken roads and the faint guide circles share this mesh. Colour refills it whenever a
        /// take, a reset, a search or a change of mark size happens.
        /// </summary>
        private static Lines _lines;
        /// <summary>
        /// Roads whose two ends are both held or the start, drawn as a narrow bright stroke over
        /// the wide faint stroke in _glowLines.
        /// </summary>
        private static Lines _litLines;
        private static Lines _glowLines;
        /// <summary>
        /// The hovered locked town's path. PreviewLines refills it alone, so hovering never
        /// triggers a full recolour.
        /// </summary>
        private static Lines _preview;
        /// <summary>
        /// Five dot meshes, each with a single texture set in Build: soft glows, filled discs, thin
        /// rings, diamonds and diamond outlines.
        /// </summary>
        private static Dots _halos;
        private static Dots _fills;
        private static Dots _rings;
        private static Dots _gems;
        private static Dots _gemRings;
        /// <summary>
        /// Ring shown around the hovered town; MarkHover sizes it, moves it and hides it.
        /// </summary>
        private static RectTransform _hoverMark;
        private static Image _hoverImage;
        /// <summary>
        /// The centre medallion, drawn as a fan by the Disc class with a radius of 150 chart units.
        /// </summary>
        private static Disc _medal;
        /// <summary>
        /// Target of the eased wheel zoom. Each notch multiplies it, so fast scrolling builds up a
        /// goal before the eased approach catches up.
        /// </summary>
        private static float _wheelGoal;
        /// <summary>
        /// View point the wheel zoom keeps still. It is taken from the cursor when the wheel moved.
        /// </summary>
        private static Vector2 _wheelPoint;
        /// <summary>
        /// True while the eased wheel zoom is still approaching _wheelGoal. Any flight, a drag,
        /// Home or Open clears it.
        /// </summary>
        private static bool _wheeling;
        /// <summary>
        /// Last size ReadSize applied to ViewWidth and ViewHeight.
        /// </summary>
        private static Vector2 _sizeSeen;

        /// <summary>
        /// Textures are made lazily and kept for the life of the process; Close leaves them alone,
        /// so they are reused on every later Open.
        /// </summary>
        private static Texture _glowTexture;
        private static Texture _diamondTexture;
        private static Texture _diamondRingTexture;
        private static Texture _thinRingTexture;
        private static Texture _medalTexture;
        private static Texture _gradientTexture;

        /// <summary>How long the last Open took, for the timing report.</summary>
        internal static float OpenMs;

        /// <summary>How long the last recolour took, for the timing report.</summary>
        internal static float RebuildMs;
        private static Sprite _glowSprite;

        /// <summary>
        /// The search box and its hit count survive Frame's teardown. They are only recreated after
        /// Build or Close sets these fields to null.
        /// </summary>
        private static InputField _search;
        private static Text _hitsText;
        /// <summary>
        /// The definition the current chart was built from. Tick compares it by reference, so a
        /// newly loaded definition always triggers a full Build, even if its contents are equal.
        /// </summary>
        private static TreeDef _built;

        /// <summary>
        /// Makes a square texture that is white everywhere, with alpha taken from the callback. u
        /// and v run over the pixel centres from just above -1 to just below 1; at size 64 the
        /// first column gets u = (0.5 / 64) * 2 - 1 ≈ -0.984. A shape drawn out to radius 1
        /// therefore just touches the texture's edges.
        /// </summary>
        private static Texture2D MakeTexture(int size, Func<float, float, float> alpha)
        {
            var picture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var colours = new Color32[size * size];
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    var u = (x + 0.5f) / size * 2f - 1f;
                    var v = (y + 0.5f) / size * 2f - 1f;
                    // The callback may return any value; clamping lets the shape functions below
                    // use steep ramps such as * 32 and leave the saturation to this line.
                    var a = Mathf.Clamp01(alpha(u, v));
                    colours[y * size + x] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            }

            // Apply(false, true) uploads the pixels without mipmaps and makes the texture no
            // longer readable on the CPU, so these pixels cannot be edited after this point.
            picture.SetPixels32(colours);
            // Clamp stops bilinear sampling at the edges from wrapping in texels from the opposite
            // side.
            picture.wrapMode = TextureWrapMode.Clamp;
            picture.filterMode = FilterMode.Bilinear;
            picture.Apply(false, true);
            return picture;
        }

        /// <summary>A star blur, soft-centred and faded outwards.</summary>
        private static Texture GlowTexture()
        {
            // The texture is shared by the halos, the stars, the haze and the district washes, so
            // it is made once and then reused.
            if (_glowTexture != null)
            {
                return _glowTexture;
            }

            return _glowTexture = MakeTexture(128, delegate(float u, float v)
            {
                var d = Mathf.Sqrt(u * u + v * v);
                // Alpha falls from 1 at the centre to 0 at radius 1 and stays 0 beyond it. For
                // example, at d = 0.5 the alpha is 0.5^2.2 ≈ 0.22, which gives a tight core and a
                // long faint tail.
                return d >= 1f ? 0f : Mathf.Pow(1f - d, 2.2f);
            });
        }

        /// <summary>
        /// The same glow texture wrapped as a centred sprite, for the Image components used by the
        /// washes and the haze, which take sprites rather than textures.
        /// </summary>
        private static Sprite GlowSprite()
        {
            if (_glowSprite == null)
            {
                var picture = (Texture2D)GlowTexture();
                _glowSprite = Sprite.Create(picture, new Rect(0f, 0f, picture.width, picture.height),
                    new Vector2(0.5f, 0.5f), 100f);
            }

            return _glowSprite;
        }

        /// <summary>A filled diamond, the keystone's shape.</summary>
        private static Texture DiamondTexture()
        {
            return _diamondTexture ?? (_diamondTexture = MakeTexture(64, delegate(float u, float v)
            {
                // Alpha reaches 1 once |u| + |v| is 1/32 inside the edge, which is about one texel
                // at size 64. The diamond is therefore solid, with an edge one pixel wide.
                return (1f - (Mathf.Abs(u) + Mathf.Abs(v))) * 32f;
            }));
        }

        /// <summary>A diamond outline, the collar around a keystone.</summary>
        private static Texture DiamondRingTexture()
        {
            return _diamondRingTexture ?? (_diamondRingTexture = MakeTexture(128, delegate(float u, float v)
            {
                var d = Mathf.Abs(u) + Mathf.Abs(v);
                // The smaller of two ramps is used, so the texture is opaque only in a band from
                // |u| + |v| ≈ 0.868 to ≈ 0.972. It is transparent inside 0.84 and outside 1, which
                // leaves a hollow diamond outline.
                return Mathf.Min((1f - d) * 36f, (d - 0.84f) * 36f);
            }));
        }

        /// <summary>
        /// A circular ring on the same pattern as the diamond outline. It is opaque between radius
        /// 0.8 + 1/64 and 1 - 1/64, and serves both the ring dots and the hover mark.
        /// </summary>
        private static Texture ThinRingTexture()
        {
            return _thinRingTexture ?? (_thinRingTexture = MakeTexture(128, delegate(float u, float v)
            {
                var d = Mathf.Sqrt(u * u + v * v);
                return Mathf.Min((1f - d) * 64f, (d - 0.8f) * 64f);
            }));
        }

        /// <summary>
        /// One image for all of them, tinted per town, so one draw call covers
        /// every town and every ring and dot batches with it.
        /// </summary>
        private static Texture DiscTexture()
        {
            // The cached texture is only reused when it carries the name MakeDisc gives it.
            // Anything else left in _roundTexture is replaced by a freshly made disc.
            if (_roundTexture != null && _roundTexture.name == "mp_disc")
            {
                return _roundTexture;
            }

            return _roundTexture = MakeDisc();
        }

        private static Texture MakeDisc()
        {
            var picture = MakeTexture(64, delegate(float u, float v)
            {
                // A solid disc whose edge ramps over about one texel at size 64. It is tinted per
                // dot through vertex colours, so one texture serves every fill.
                return (1f - Mathf.Sqrt(u * u + v * v)) * 32f;
            });
            picture.name = "mp_disc";
            return picture;
        }

        private static Texture GradientTexture()
        {
            if (_gradientTexture == null)
            {
                // Two columns by 128 rows. A RawImage stretches it over the whole screen, so only
                // the vertical colour change matters.
                var picture = new Texture2D(2, 128, TextureFormat.RGBA32, false);
                var colours = new Color32[256];
                for (var y = 0; y < 128; y++)
                {
                    // Row 0 is the bottom of a Unity texture, so t = 0 puts the lighter colour at
                    // the bottom of the screen and the darker one at the top. Both columns of a
                    // row get the same colour.
                    var t = y / 127f;
                    var colour = Color.Lerp(new Color(0.03f, 0.04f, 0.075f, 1f),
                        new Color(0.012f, 0.016f, 0.036f, 1f), t);
                    colours[y * 2] = colour;
                    colours[y * 2 + 1] = colour;
                }

                picture.SetPixels32(colours);
                picture.wrapMode = TextureWrapMode.Clamp;
                picture.filterMode = FilterMode.Bilinear;
                picture.Apply(false, true);
                _gradientTexture = picture;
            }

            return _gradientTexture;
        }

        /// <summary>The Tree of Midgard medallion from the embedded resources, or <c>null</c>.</summary>
        private static Texture MedalTexture()
        {
            // Loading is only tried while the field is null. A missing resource, a failed decode
            // or any exception leaves it null, so each later Build tries again and Medallion falls
            // back to the plain dark disc.
            if (_medalTexture == null)
            {
                try
                {
                    using (var stream = typeof(GreatTreeMap).Assembly.GetManifestResourceStream(
                        "CysaRa.Backdrops.tree_medallion.jpg"))
                    {
                        if (stream != null)
                        {
                            using (var memory = new System.IO.MemoryStream())
                            {
                                stream.CopyTo(memory);
                                var picture = new Texture2D(2, 2, TextureFormat.RGB24, false);
                                // LoadImage is called through a delegate that SafeAccess.Call
                                // looks up from a type, a method name and parameter types. If no
                                // delegate comes back, or decoding returns false, the 2 x 2
                                // texture is destroyed and nothing is cached.
                                var load = SafeAccess.Call<Func<Texture2D, byte[], bool>>(typeof(ImageConversion),
                                    "LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });
                                if (load != null && load(picture, memory.ToArray()))
                                {
                                    picture.wrapMode = TextureWrapMode.Clamp;
                                    picture.filterMode = FilterMode.Bilinear;
                                    _medalTexture = picture;
                                }
                                else
                                {
                                    UnityEngine.Object.Destroy(picture);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return _medalTexture;
        }

        /// <summary>
        /// True from a successful Open until Close, because both are keyed on the panel reference.
        /// </summary>
        internal static bool IsOpen
        {
            get { return _panel != null; }
        }

        /// <summary>Open the map from the keybind.</summary>
        internal static void Open()
        {
            // Nothing happens without a display, without a local player, without the GUI root, or
            // when the map is already open; a second press of the keybind is therefore ignored.
            if (GUIManager.IsHeadless() || Player.m_localPlayer == null || _panel != null ||
                GUIManager.CustomGUIFront == null)
            {
                return;
            }

            // When the map feature is switched off, the player gets a centred message instead of
            // the chart.
            if (!GreatTree.MapOn)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, Loc.T("tree_off"), 0, null);
                return;
            }

            var def = GreatTree.Def;
            // Only a definition with map coordinates and at least one node can be drawn; any other
            // stops here before anything is created.
            if (def == null || !def.IsMap || def.Nodes.Count == 0)
            {
                return;
            }

            var stopwatch = Stopwatch.StartNew();
            GreatTree.AskSoon();
            // The panel stretches over the whole front GUI canvas, with zero offsets on all four
            // sides.
            _panel = new GameObject("MP_GreatTreeMap", typeof(RectTransform));
            var rect = (RectTransform)_panel.transform;
            rect.SetParent(GUIManager.CustomGUIFront.transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            // Being the last sibling draws the panel above the other children of the front canvas.
            rect.SetAsLastSibling();
            // Paired with BlockInput(false) in Close. Every path that destroys the panel goes
            // through Close, so the block is released.
            GUIManager.BlockInput(true);
            // Per-open UI state is reset here: no sources view, no switching mode, no selection,
            // no hover and no armed buttons. _built is cleared so the coming Build is recorded
            // against the current definition.
            _sources = false;
            _switching = false;
            _selected = "";
            _hover = "";
            _moveArmed = "";
            _resetArmed = 0f;
            _built = null;
            _wheeling = false;

            // The viewport size is read before anything is sized from it.
            ReadSize();
            // Build computes _minZoom from the tree's bounds and fills Spots. Home needs both to
            // frame the tree or to find the start, so it must come after.
            Build();
            Home(true);
            // Total time for ReadSize, Build and Home, kept for the timing report.
            OpenMs = (float)stopwatch.Elapsed.TotalMilliseconds;
        }

        /// <summary>
        /// Reads the visible size from the real canvas, falling back to 1920x1080
        /// while the canvas is not laid out yet.
        /// </summary>
        private static void ReadSize()
        {
            // Reads the laid-out size of the front canvas. For example, a canvas that still
            // reports 0 x 0 gives the 1920 x 1080 fallback, because anything under 400 x 300 is
            // treated as not yet laid out.
            var size = GUIManager.CustomGUIFront.transform.GetComponent<RectTransform>().rect.size;
            if (size.x < 400f || size.y < 300f)
            {
                size = new Vector2(1920f, 1080f);
            }

            // ViewWidth and ViewHeight size the layers, the header, the footer, the cards, the pan
            // clamp and the minimum zoom, so this has to run before any of those are built.
            ViewWidth = size.x;
            ViewHeight = size.y;
            _sizeSeen = size;
        }

        /// <summary>Close, and give the input back.</summary>
        internal static void Close()
        {
            if (_panel == null)
            {
                return;
            }

            // Destroy removes the panel and all its children at the end of the frame. The
            // references are nulled straight away so that IsOpen, Tick and the other methods see
            // the map as closed immediately.
            UnityEngine.Object.Destroy(_panel);
            _panel = null;
            _view = null;
            _content = null;
            _labelLayer = null;
            _overlay = null;
            _frame = null;
            _detail = null;
            _tip = null;
            _note = null;
            _cross = null;
            _lines = null;
            _litLines = null;
            _glowLines = null;
            _preview = null;
            _halos = null;
            _fills = null;
            _rings = null;
            _gems = null;
            _gemRings = null;
            _hoverMark = null;
            _hoverImage = null;
            _medal = null;
            // NaN never compares equal to anything, so the first Place after the next Open always
            // writes the pan to the content.
            _placedPan = new Vector2(float.NaN, float.NaN);
            _search = null;
            _hitsText = null;
            _built = null;
            // The caches are cleared, but _zoom, _zoomGoal and _query are not. The next Open
            // therefore starts from the last zoom (clamped in Build), and Frame puts the old query
            // back into the search box.
            Labels.Clear();
            Spots.Clear();
            Radius.Clear();
            RegionColour.Clear();
            Icons.Clear();
            EdgeEnds.Clear();
            EdgeShapes.Clear();
            DecorShapes.Clear();
            Hits.Clear();
            PreviewPath.Clear();
            _previewFor = "";
            _tipFor = "";
            // Gives the input back, matching BlockInput(true) in Open.
            GUIManager.BlockInput(false);
        }

        /// <summary>Called every frame while the map is open: input, flying, hover.</summary>
        internal static void Tick()
        {
            // Does nothing while closed, so callers can run it every frame without checking
            // IsOpen.
            if (_panel == null)
            {
                return;
            }

            // The map closes when the player is gone, when the feature is switched off, or when
            // cancel is pressed, on keyboard or controller.
            if (Player.m_localPlayer == null || !GreatTree.MapOn || ControllerUi.CancelPressed())
            {
                Close();
                return;
            }

            var def = GreatTree.Def;
            // A definition that disappears, or is no longer a map, closes the screen instead of
            // drawing stale data.
            if (def == null || !def.IsMap)
            {
                Close();
                return;
            }

            // A different definition object means different towns and roads, so all geometry is
            // rebuilt, not just recoloured.
            if (!ReferenceEquals(def, _built))
            {
                Build();
            }
            else if (_shown != GreatTree.ViewVersion)
            {
                // A new ViewVersion with the same definition only needs new colours, new header
                // numbers and a new card; the geometry stays.
                Refresh();
            }

            // The order matters. Steer updates _pan and _zoom, Place applies them and moves the
            // captions, and Hover then picks the town under the cursor with the camera that was
            // just applied.
            Steer();
            Place();
            Hover();

            // The reset button stays armed until the time stored when it was pressed, four seconds
            // later. After that it is disarmed and Frame rewrites its caption back to the normal
            // text.
            if (_resetArmed > 0f && Time.unscaledTime > _resetArmed)
            {
                _resetArmed = 0f;
                Frame();
            }

            // The card is rebuilt only when the build changed or the selection moved. Detail
            // itself records both values, so this fires once per change.
            if (_detailVersion != GreatTree.ViewVersion || _detailFor != _selected)
            {
                Detail();
            }
        }

        /// <summary>Turn towards a town and settle on it.</summary>
        internal static void FlyTo(string id, float zoom)
        {
            Vector2 target;
            // An unknown or null id, or a closed map, leaves the camera untouched.
            if (_panel == null || !Spots.TryGetValue(id ?? "", out target))
            {
                return;
            }

            // A flight overrides any wheel zoom still easing in.
            _wheeling = false;
            _zoomGoal = Mathf.Clamp(zoom, _minZoom, MaxZoom);
            // A chart point p shows at _pan + p * zoom, so centring it needs _pan = -p * zoom. For
            // example, a town at (400, 0) at zoom 0.62 gives a pan goal of (-248, 0).
            _panGoal = -target * _zoomGoal;
            // Steer eases _zoom and _pan towards the goals each frame while this flag is set. Key
            // panning, key zoom, a drag or the wheel clears it.
            _flying = true;
        }

        /// <summary>Move straight there, with no flight.</summary>
        internal static void Jump(string id, float zoom)
        {
            // When the id is unknown, FlyTo returns early, and the snap below moves to whatever
            // goals were already set.
            FlyTo(id, zoom);
            _zoom = _zoomGoal;
            _pan = _panGoal;
            _flying = false;
            // Place is called straight away so the content shows the new camera in the same frame,
            // not on the next Tick.
            Place();
        }

        internal static void Home(bool instant)
        {
            var def = GreatTree.Def;
            if (def == null)
            {
                return;
            }

            _wheeling = false;
            // The target is the chosen start, or the root when no start has been picked.
            var target = GreatTree.StartPicked ? GreatTree.StartId : def.Root;
            // A fresh build with no start and nothing held shows the whole tree, centred at
            // minimum zoom, instead of flying to the root.
            if (!GreatTree.StartPicked && GreatTree.Held.Count == 0)
            {
                _zoomGoal = _minZoom;
                _panGoal = Vector2.zero;
                _flying = true;
            }
            else
            {
                // Any other state flies to the start at a fixed zoom of 0.62, which FlyTo clamps
                // into the current range.
                FlyTo(target, 0.62f);
            }

            // Open passes true so the first frame already shows the final view. The footer button,
            // the Home key and the left shoulder pass false and fly there.
            if (instant)
            {
                _zoom = _zoomGoal;
                _pan = _panGoal;
                _flying = false;
                Place();
            }
        }

        /// <summary>Highlight a town and write its card. Selecting never spends a point.</summary>
        internal static void Select(string id)
        {
            // Selecting a town leaves the sources view and disarms a pending start move, so a
            // later press on a start card needs its two presses again.
            _selected = id ?? "";
            _sources = false;
            _moveArmed = "";
            Detail();
        }

        /// <summary>Build everything that does not change between opens.</summary>
        private static void Build()
        {
            // The definition is read from GreatTree, not from _built, so a call from Tick after a
            // change builds the new tree.
            var def = GreatTree.Def;

            // Removes everything from an earlier build. Destroy is deferred to the end of the
            // frame, so the old children disappear in the same frame the new ones first draw.
            for (var i = _panel.transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(_panel.transform.GetChild(i).gameObject);
            }

            Labels.Clear();
            Spots.Clear();
            Radius.Clear();
            RegionColour.Clear();
            Icons.Clear();
            EdgeEnds.Clear();
            EdgeShapes.Clear();
            // _built and _shown are set before anything else, so the following Tick neither builds
            // again nor refreshes this same version.
            _built = def;
            _shown = GreatTree.ViewVersion;
            _detail = null;
            _tip = null;
            _note = null;
            _search = null;
            _hitsText = null;
            _tipFor = "";
            // null rather than an empty string, so it can never equal _selected, and the card
            // counts as stale until Detail runs.
            _detailFor = null;

            // The size is read again, so a rebuild after a window change lays everything out for
            // the new size.
            ReadSize();

            // _view stretches over the panel. Its children are laid out from its centre by Layer,
            // with explicit sizes.
            _view = Layer("View", _panel.transform, new Vector2(ViewWidth, ViewHeight), Vector2.zero);
            _view.anchorMin = Vector2.zero;
            _view.anchorMax = Vector2.one;
            _view.offsetMin = Vector2.zero;
            _view.offsetMax = Vector2.zero;

            // The backdrop stays in its own canvas, so moving the map does not redraw it.
            var background = Layer("Back", _view, new Vector2(ViewWidth, ViewHeight), Vector2.zero);
            // A nested Canvas makes this layer batch and redraw separately from its siblings.
            background.gameObject.AddComponent<Canvas>();
            BackDrop(background);

            // The chart gets its own nested canvas as well, so a pan, a zoom or a mesh rebuild
            // only re-batches this layer. Its 10 x 10 size has no effect on placement, because
            // children are anchored to its centre and placed in chart units.
            _content = Layer("Map", _view, new Vector2(10f, 10f), Vector2.zero);
            _content.gameObject.AddComponent<Canvas>();

            // Captions get a separate canvas, so moving or toggling them does not re-batch the
            // chart meshes.
            _labelLayer = Layer("Names", _view, new Vector2(ViewWidth, ViewHeight), Vector2.zero);
            _labelLayer.gameObject.AddComponent<Canvas>();

            // The overlay is the layer with a GraphicRaycaster, so the buttons on the tip, note
            // and detail cards can receive clicks.
            _overlay = Layer("Over", _view, new Vector2(ViewWidth, ViewHeight), Vector2.zero);
            _overlay.gameObject.AddComponent<Canvas>();
            _overlay.gameObject.AddComponent<GraphicRaycaster>();

            // The header and footer hang from the panel after _view, so they draw above the chart
            // and the cards.
            _frame = Layer("Frame", _panel.transform, new Vector2(ViewWidth, ViewHeight), Vector2.zero)
                .gameObject;

            // RegionColour has to be filled first, because Washes, Names and Colour index it
            // directly by region id.
            foreach (var region in def.Regions)
            {
                RegionColour[region.Id] = ParseColour(region.Colour);
            }

            // Every node gets a map position and a hover radius. Starts are written afterwards, so
            // a start that shares an id with a node takes the start's position and size.
            foreach (var node in def.Nodes)
            {
                Spots[node.Id] = new Vector2(node.MapX, node.MapY);
                Radius[node.Id] = SizeOf(def, node.Kind);
            }

            foreach (var start in def.Starts.Values)
            {
                Spots[start.Id] = new Vector2(start.X, start.Y);
                // The root gets radius 150, the same as the medallion, so the whole centre disc
                // counts as the root when hovering.
                Radius[start.Id] = start.Id == def.Root ? 150f : SizeOf(def, start.Kind);
            }

            var bounds = Bounds();
            // The vertical room leaves 276 pixels for the header, footer, hint line and margins.
            // It never drops below 200, even in a tiny window.
            var reach = Mathf.Max(ViewHeight - 276f, 200f);
            // For example, in a 1920 x 1080 view with the farthest town 1900 units out (bounds
            // 3800 wide), the width allows 1620 / 3800 ≈ 0.43 and the height 804 / 3800 ≈ 0.21.
            // _minZoom becomes ≈ 0.21, always kept within 0.05 to 0.6.
            _minZoom = Mathf.Clamp(Mathf.Min(Mathf.Max(ViewWidth - 300f, 200f) / bounds.width, reach / bounds.height), 0.05f, 0.6f);
            // A zoom carried over from an earlier open, or from a smaller window, is pulled into
            // the new range.
            _zoom = Mathf.Clamp(_zoom, _minZoom, MaxZoom);
            _zoomGoal = Mathf.Clamp(_zoomGoal, _minZoom, MaxZoom);
            // The mark size starts at the step for the current zoom, so the first Colour draws
            // marks at the right size.
            _ds = DsFor(_zoom);

            // The washes are created before the meshes, so they sit behind every road and dot.
            // Shapes only fills EdgeEnds and EdgeShapes for Colour to draw later.
            Washes(def);
            Shapes(def);

            // The plan first, the wash of road already taken on top of it,
            // and the pen last.
            _lines = Mesh<Lines>("Paths", _content);
            _glowLines = Mesh<Lines>("Glow", _content);
            _litLines = Mesh<Lines>("Lit", _content);
            _preview = Mesh<Lines>("Preview", _content);

            // All dots draw over every road. Each of these is a single mesh with one texture, and
            // sibling order sets the layering: halos, fills, diamonds, the medal, then rings and
            // diamond collars.
            _halos = Mesh<Dots>("Halos", _content);
            _halos.Picture = GlowTexture();
            _fills = Mesh<Dots>("Fills", _content);
            _fills.Picture = DiscTexture();

            // Keystones are drawn as diamonds.
            _gems = Mesh<Dots>("Gems", _content);
            _gems.Picture = DiamondTexture();
            // The medal is added between the diamonds and the rings, so the rings that Colour puts
            // around the centre draw on top of its rim.
            Medallion();
            _rings = Mesh<Dots>("Rings", _content);
            _rings.Picture = ThinRingTexture();
            _gemRings = Mesh<Dots>("GemRings", _content);
            _gemRings.Picture = DiamondRingTexture();

            // Icons and start runes are Image and Text children added after the meshes, so they
            // sit above the dots. Decor only prepares the guide shapes for Colour. Names fills the
            // label layer.
            IconsFor(def);
            Decor(def);
            StartMarks(def);
            Names(def);

            // The hover ring is the last child of _content, so it draws above everything on the
            // chart. It starts hidden until MarkHover has a town to show.
            var hover = new GameObject("Hover", typeof(RectTransform), typeof(RawImage));
            _hoverMark = (RectTransform)hover.transform;
            _hoverMark.SetParent(_content, false);
            _hoverImage = null;
            var hoverImage = hover.GetComponent<RawImage>();
            hoverImage.texture = ThinRingTexture();
            hoverImage.color = new Color(1f, 0.93f, 0.7f, 0.95f);
            hoverImage.raycastTarget = false;
            hover.SetActive(false);

            // A small ring at the centre of the view. Place shows it only in controller mode,
            // where Hover picks at the view centre instead of under the mouse.
            _cross = Layer("Cross", _overlay, new Vector2(18f, 18f), Vector2.zero).gameObject;
            var mark = _cross.AddComponent<Image>();
            mark.sprite = RingSprite;
            mark.color = new Color(1f, 0.9f, 0.7f, 0.8f);
            mark.raycastTarget = false;

            // Frame builds the header, the footer and the search box. FindHits rebuilds the hits
            // from the kept query and colours the chart, and Refresh colours again and builds the
            // note and card. The -1 values then force Place to apply the scale, the pan and the
            // caption layout.
            Frame();
            FindHits();
            Refresh();
            _shownZoom = -1f;
            _placedZoom = -1f;
            Place();
        }

        /// <summary>
        /// The current size step for marks and road widths, set by DsFor through Rescale and read
        /// by Colour and MarkHover.
        /// </summary>
        private static float _ds = 1f;

        /// <summary>Marks grow in steps as the map zooms out, so they stay readable.</summary>
        private static float DsFor(float zoom)
        {
            // Counts how many 1.25x steps fit into 0.5 / zoom, kept within 1 to 2.4. For example,
            // zoom 0.5 gives step 0 and ds 1; zoom 0.3 gives log(1.667) / log(1.25) ≈ 2.29,
            // rounded to 2, so ds 1.5625; zoom 0.2 hits the 2.4 cap, ≈ 3.92 rounds to 4, so ds ≈
            // 2.44.
            var factor = Mathf.Round(Mathf.Log(Mathf.Clamp(0.5f / Mathf.Max(0.05f, zoom), 1f, 2.4f)) / Mathf.Log(1.25f));
            return Mathf.Pow(1.25f, factor);
        }

        /// <summary>
        /// One screen filling gradient, a few soft patches of haze and a fixed field
        /// of stars, so the screen reads as deep sky rather than as an instrument panel.
        /// </summary>
        private static void BackDrop(RectTransform parent)
        {
            // A RawImage stretched over the whole backdrop layer shows the gradient; it never
            // catches clicks.
            var sky = new GameObject("Sky", typeof(RectTransform), typeof(RawImage));
            var skyRect = (RectTransform)sky.transform;
            skyRect.SetParent(parent, false);
            skyRect.anchorMin = Vector2.zero;
            skyRect.anchorMax = Vector2.one;
            skyRect.offsetMin = Vector2.zero;
            skyRect.offsetMax = Vector2.zero;
            var skyImage = sky.GetComponent<RawImage>();
            skyImage.texture = GradientTexture();
            skyImage.raycastTarget = false;

            // Each row is the x and y position as a fraction of the view size, the diameter in
            // view heights, and the alpha of one haze patch.
            var patches = new[]
            {
                new[] { -0.28f, 0.12f, 1.5f, 0.10f },
                new[] { 0.30f, -0.18f, 1.3f, 0.08f },
                new[] { 0.02f, 0.30f, 1.1f, 0.06f }
            };

            for (var p = 0; p < patches.Length; p++)
            {
                // The diameter is measured in view heights on both axes, so each patch stays round
                // in any window shape.
                var haze = Layer("Mist", parent, Vector2.one * (ViewHeight * patches[p][2]),
                    new Vector2(ViewWidth * patches[p][0], ViewHeight * patches[p][1]));
                var image = haze.gameObject.AddComponent<Image>();
                image.sprite = GlowSprite();
                image.color = new Color(0.14f, 0.20f, 0.42f, patches[p][3]);
                image.raycastTarget = false;
            }

            var stars = Mesh<Dots>("Stars", parent);
            stars.Picture = GlowTexture();
            // A fixed seed gives the same star field on every open, spread over the current view
            // size.
            var random = new System.Random(1670);
            for (var s = 0; s < 380; s++)
            {
                var x = ((float)random.NextDouble() - 0.5f) * ViewWidth;
                var y = ((float)random.NextDouble() - 0.5f) * ViewHeight;
                // Star radii run from 0.7 to 2.2 and alpha from 0.18 to 0.58, and about 18% of the
                // stars are warm gold instead of pale blue.
                var size = 0.7f + (float)random.NextDouble() * 1.5f;
                var bright = 0.18f + (float)random.NextDouble() * 0.40f;
                var gold = random.NextDouble() < 0.18;
                stars.Add(new Vector2(x, y), size,
                    gold ? new Color(1f, 0.90f, 0.75f, bright) : new Color(0.80f, 0.88f, 1f, bright));
            }

            // Asks Unity UI to rebuild this mesh through OnPopulateMesh before it next renders.
            stars.SetVerticesDirty();
        }

        /// <summary>
        /// The Tree of Midgard medallion at the centre of the map, or a dark disc
        /// when the picture is missing.
        /// </summary>
        private static void Medallion()
        {
            var go = new GameObject("Medal", typeof(RectTransform), typeof(CanvasRenderer));
            var rect = (RectTransform)go.transform;
            rect.SetParent(_content, false);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            // The rect stays 10 x 10. Disc draws its own fan out to Radius, whatever size the rect
            // has.
            rect.sizeDelta = Vector2.one * 10f;
            rect.anchoredPosition = Vector2.zero;
            _medal = go.AddComponent<Disc>();
            _medal.Picture = MedalTexture();
            _medal.Radius = 150f;
            // With the picture, a light grey tint dims it slightly; without one, the disc is dark
            // navy, so the centre still reads as a medal.
            _medal.color = _medal.Picture != null ? new Color(0.92f, 0.92f, 0.92f, 1f) : new Color(0.07f, 0.08f, 0.12f, 1f);
            _medal.raycastTarget = false;
        }

        /// <summary>Recolour and close up everything, after a choice or a reset.</summary>
        private static void Refresh()
        {
            // The version is recorded even when nothing is built yet, so Tick does not keep
            // calling this before the meshes exist.
            _shown = GreatTree.ViewVersion;
            if (_lines == null)
            {
                return;
            }

            // Colour redraws the chart, Frame rewrites the header numbers and buttons, and Note
            // shows or hides the start and old-build card. Clearing _tipFor and _previewFor makes
            // the next Hover rebuild both against the new state.
            Colour();
            Frame();
            Note();
            _tipFor = "";
            _previewFor = "";
            PreviewPath.Clear();
            Detail();
        }

        /// <summary>The corners of the Great Tree.</summary>
        private static Rect Bounds()
        {
            // The bounds start at the origin, so the box always contains the centre even if every
            // town lies on one side.
            float x0 = 0f, x1 = 0f, y0 = 0f, y1 = 0f;
            foreach (var entry in Spots)
            {
                x0 = Mathf.Min(x0, entry.Value.x);
                x1 = Mathf.Max(x1, entry.Value.x);
                y0 = Mathf.Min(y0, entry.Value.y);
                y1 = Mathf.Max(y1, entry.Value.y);
            }

            // The result is a square centred on the origin, sized by the farthest coordinate on
            // any axis. For example, x from -1200 to 900 and y from -800 to 1500 give half = 1500
            // and the rect (-1500, -1500, 3000, 3000).
            var half = Mathf.Max(Mathf.Max(-x0, x1), Mathf.Max(-y0, y1));
            return new Rect(-half, -half, half * 2f, half * 2f);
        }

        private static float SizeOf(TreeDef def, string kind)
        {
            float value;
            // Sizes given in the data take priority; a null kind is looked up as an empty string.
            if (def.Sizes.TryGetValue(kind ?? "", out value))
            {
                return value;
            }

            // Built-in radii in chart units, used when the data gives no size for the kind. Any
            // unknown kind falls to 12, the size of a small town.
            switch (kind)
            {
                case "keystone":
                    return 27f;
                case "notable":
                    return 19f;
                case "start":
                    return 46f;
                case "root":
                    return 58f;
                default:
                    return 12f;
            }
        }

        private static Color ParseColour(string hex)
        {
            Color colour;
            // An empty or unparseable colour string falls back to the same warm beige that
            // RegionOf uses.
            return !string.IsNullOrEmpty(hex) && ColorUtility.TryParseHtmlString(hex, out colour)
                ? colour : new Color(0.84f, 0.8f, 0.71f, 1f);
        }

        private static Color RegionOf(TreeDef def, string id)
        {
            var node = def.Of(id);
            // A node's region comes first, then a start's. An id that is neither gives the empty
            // region and the fallback colour.
            var region = node != null ? node.Region : (def.Starts.ContainsKey(id ?? "") ? def.Starts[id ?? ""].Region : "");
            Color colour;
            return RegionColour.TryGetValue(region ?? "", out colour)
                ? colour : new Color(0.84f, 0.8f, 0.71f, 1f);
        }

        /// <summary>One child at the centre with an explicit size, so nothing stretches to its parent.</summary>
        private static RectTransform Layer(string name, Transform parent, Vector2 size, Vector2 at)
        {
            // Anchors and pivot are centred, so the given position is an offset from the parent's
            // centre and the size is exactly the one given.
            var go = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = size;
            rect.anchoredPosition = at;
            return rect;
        }

        private static T Mesh<T>(string name, Transform parent) where T : MaskableGraphic
        {
            // Custom meshes get a 9000 x 9000 rect centred on the parent. Their vertices are
            // written in chart coordinates around that centre, and they never catch clicks.
            var graphic = Layer(name, parent, new Vector2(9000f, 9000f), Vector2.zero).gameObject.AddComponent<T>();
            graphic.raycastTarget = false;
            // White means the Graphic's own colour adds no tint; each mesh sets its colours per
            // vertex.
            graphic.color = Color.white;
            return graphic;
        }

        /// <summary>One soft tint behind each district.</summary>
        private static void Washes(TreeDef def)
        {
            foreach (var region in def.Regions)
            {
                // The root district has no wash; the medallion and rings mark the centre instead.
                if (region.Start == def.Root)
                {
                    continue;
                }

                var centre = Centre(def, n => n.Region == region.Id);
                var colour = RegionColour[region.Id];
                // The tint is a 1700-unit glow centred 12% further from the origin than the
                // district's average town position, so it leans outward, away from the shared
                // centre.
                var go = Layer("Wash", _content, Vector2.one * 1700f, centre * 1.12f).gameObject;
                var image = go.AddComponent<Image>();
                image.sprite = GlowSprite();
                // The alpha is kept at 0.075, so overlapping washes of neighbouring districts only
                // tint the sky faintly.
                image.color = new Color(colour.r, colour.g, colour.b, 0.075f);
                image.raycastTarget = false;
            }
        }

        /// <summary>The rune as printed, falling back to the first letter of the district's name.</summary>
        private static string RuneOf(TreeRegionDef region)
        {
            Font font = Jotunn.Managers.GUIManager.Instance.NorseBold;
            var rune = region.Rune ?? "";
            // The printed rune is used only when the bold Norse font has a glyph for its first
            // character.
            if (rune.Length > 0 && font != null && font.HasCharacter(rune[0]))
            {
                return rune;
            }

            // Otherwise the first letter of the district's display name is upper-cased. For
            // example, a name starting with "a" gives "A". An empty name gives an empty mark.
            var fallback = GreatTree.Text(region.Name, region.Id);
            return fallback.Length > 0 ? fallback.Substring(0, 1).ToUpperInvariant() : "";
        }

        private static Vector2 Centre(TreeDef def, Func<TreeNodeDef, bool> which)
        {
            var sum = Vector2.zero;
            var count = 0;
            foreach (var node in def.Nodes)
            {
                if (which(node))
                {
                    sum += new Vector2(node.MapX, node.MapY);
                    count += 1;
                }
            }

            // Returns the mean position of the matching nodes. With no match it returns the origin
            // instead of dividing by zero.
            return count > 0 ? sum / count : Vector2.zero;
        }

        /// <summary>
        /// Every road once: the edges from the data with their bows, then each
        /// town's neighbours that no edge has drawn yet.
        /// </summary>
        private static void Shapes(TreeDef def)
        {
            // Unordered pair keys of every road drawn so far. Without them, the neighbour pass
            // would add each data edge a second time.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var edge in def.Edges)
            {
                // Edges with an end that has no position are skipped, because they have nothing to
                // be drawn at.
                if (!Spots.ContainsKey(edge.A) || !Spots.ContainsKey(edge.B))
                {
                    continue;
                }

                seen.Add(Key(edge.A, edge.B));
                EdgeEnds.Add(new KeyValuePair<string, string>(edge.A, edge.B));
                // EdgeEnds and EdgeShapes are parallel lists: index e in one always matches index
                // e in the other, and Colour and PreviewLines rely on that.
                EdgeShapes.Add(Curve(Spots[edge.A], Spots[edge.B], edge));
            }

            foreach (var node in def.Nodes)
            {
                foreach (var other in def.Neighbours(node.Id))
                {
                    // seen.Add returns false for a pair already drawn from either direction, which
                    // skips it. Neighbour roads are always straight.
                    if (!Spots.ContainsKey(other) || !seen.Add(Key(node.Id, other)))
                    {
                        continue;
                    }

                    EdgeEnds.Add(new KeyValuePair<string, string>(node.Id, other));
                    EdgeShapes.Add(new[] { Spots[node.Id], Spots[other] });
                }
            }
        }

        private static string Key(string a, string b)
        {
            // Ordinal order makes (a, b) and (b, a) give the same key. For example, "n2" and "n10"
            // both become "n10|n2", because '1' sorts before '2'.
            return string.CompareOrdinal(a, b) < 0 ? a + "|" + b : b + "|" + a;
        }

        /// <summary>A bow about the edge's centre, or a straight line when the edge has none.</summary>
        private static Vector2[] Curve(Vector2 a, Vector2 b, TreeEdgeDef edge)
        {
            if (!edge.Arc)
            {
                return new[] { a, b };
            }

            var centre = new Vector2(edge.Cx, edge.Cy);
            var start = Mathf.Atan2(a.y - centre.y, a.x - centre.x);
            // The angle from a to b is wrapped into [-π, π), so the arc always takes the shorter
            // way round the centre.
            var sweep = Mathf.Repeat(Mathf.Atan2(b.y - centre.y, b.x - centre.x) - start + Mathf.PI, Mathf.PI * 2f) - Mathf.PI;
            var r0 = (a - centre).magnitude;
            var r1 = (b - centre).magnitude;
            // About one point per 12 chart units of arc length, kept between 2 and 48 steps. A
            // quarter turn at radius 600 would need 78 and is capped at 48; a 0.2 rad sweep at
            // radius 300 gets 5 steps, so 6 points.
            var steps = Mathf.Clamp((int)(Mathf.Abs(sweep) * Mathf.Max(r0, r1) / 12f), 2, 48);
            var points = new Vector2[steps + 1];
            for (var i = 0; i <= steps; i++)
            {
                var t = i / (float)steps;
                var angle = start + sweep * t;
                // The radius moves linearly from a's distance to b's, so ends at different
                // distances from the centre give a spiral piece that still meets both towns.
                var radius = r0 + (r1 - r0) * t;
                points[i] = centre + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
            }

            return points;
        }

        /// <summary>Faint guide circles and one spoke out to each district.</summary>
        private static void Decor(TreeDef def)
        {
            // Cleared here because Build calls this again on every rebuild, while Colour draws
            // whatever the list holds.
            DecorShapes.Clear();

            foreach (var radius in new float[] { 640f, 1020f, 1400f, 1780f })
            {
                var steps = 96;
                // 97 points with the last equal to the first, so the drawn polyline closes the
                // circle.
                var ring = new Vector2[steps + 1];
                for (var i = 0; i <= steps; i++)
                {
                    var angle = i / (float)steps * Mathf.PI * 2f;
                    ring[i] = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
                }

                DecorShapes.Add(ring);
            }

            foreach (var region in def.Regions)
            {
                if (region.Start == def.Root)
                {
                    continue;
                }

                // A district whose towns average out at the origin, or which has no towns, gives a
                // zero vector. Its normalized form is zero, which fails the length test, so no
                // spoke is drawn.
                var outward = Rim(def, region.Id).normalized;
                if (outward.sqrMagnitude < 0.1f)
                {
                    continue;
                }

                // Each spoke runs from 330 units, just outside the 178-unit centre rings, to 1780,
                // the outermost guide circle.
                DecorShapes.Add(new[] { outward * 330f, outward * 1780f });
            }
        }

        /// <summary>A point a margin past a district's farthest town, along its mean direction.</summary>
        private static Vector2 Rim(TreeDef def, string regionId)
        {
            var sum = Vector2.zero;
            var count = 0;
            var far = 0f;
            foreach (var node in def.Nodes)
            {
                if (node.Region != regionId)
                {
                    continue;
                }

                var position = new Vector2(node.MapX, node.MapY);
                sum += position;
                count += 1;
                far = Mathf.Max(far, position.magnitude);
            }

            if (count == 0)
            {
                return Vector2.zero;
            }

            // The district's mean direction, pushed 90 units past its farthest town. For example,
            // towns averaging toward (1, 0) with the farthest at 1200 give (1290, 0), where Names
            // puts the district name.
            return (sum / count).normalized * (far + 90f);
        }

        private static void IconsFor(TreeDef def)
        {
            // The towns of every cluster that has an icon.
            var byCluster = new Dictionary<string, List<TreeNodeDef>>(StringComparer.Ordinal);
            foreach (var node in def.Nodes)
            {
                TreeClusterDef cluster;
                // Only nodes in a known cluster with a non-empty icon string are grouped.
                if (!def.Clusters.TryGetValue(node.Cluster, out cluster) || cluster.Icon.Length == 0)
                {
                    continue;
                }

                List<TreeNodeDef> nodes;
                if (!byCluster.TryGetValue(cluster.Id, out nodes))
                {
                    nodes = new List<TreeNodeDef>();
                    byCluster[cluster.Id] = nodes;
                }

                nodes.Add(node);
            }

            foreach (var pair in byCluster)
            {
                // A cluster whose icon string finds no game sprite gets neither an emblem nor
                // badges.
                var sprite = IconSprite(def.Clusters[pair.Key].Icon);
                if (sprite == null)
                {
                    continue;
                }

                var centre = Vector2.zero;
                foreach (var node in pair.Value)
                {
                    centre += new Vector2(node.MapX, node.MapY);
                }

                // Three flags from the cluster id: "roots_" clusters, clusters with "_stars" in
                // the id, and whether the cluster contains any notable or keystone.
                var bare = pair.Key.StartsWith("roots_", StringComparison.Ordinal);
                var notable = false;
                foreach (var node in pair.Value)
                {
                    notable |= node.Kind == "notable" || node.Kind == "keystone";
                }

                var star = pair.Key.IndexOf("_stars", StringComparison.Ordinal) >= 0;

                // The emblem is drawn at the cluster's centre, except for root
                // clusters, star clusters with big towns, and "star_" clusters;
                // big towns carry their own badge.
                if (!bare && !(star && notable) && !pair.Key.StartsWith("star_", StringComparison.Ordinal))
                {
                    // The cluster emblem is keyed with a leading "#", so Colour can tell emblems
                    // from node badges in the same dictionary.
                    Icons["#" + pair.Key] = Picture(sprite, centre / pair.Value.Count, 30f);
                }

                foreach (var node in pair.Value)
                {
                    // Badges go on every notable, on keystones in star clusters, and in root
                    // clusters on nodes whose id ends in "5".
                    if (node.Kind == "notable" || (star && node.Kind == "keystone") || (bare && node.Id.EndsWith("5", StringComparison.Ordinal)))
                    {
                        Icons[node.Id] = Picture(sprite, new Vector2(node.MapX, node.MapY), 24f);
                    }
                }
            }
        }

        private static Image Picture(Sprite sprite, Vector2 at, float size)
        {
            // A square image of the given size at a chart position on the content layer.
            // preserveAspect keeps sprites that are not square undistorted.
            var image = Layer("Icon", _content, new Vector2(size, size), at).gameObject.AddComponent<Image>();
            image.sprite = sprite;
            image.preserveAspect = true;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>The game's sprite for a "skill:", "item:" or "se:" icon, or <c>null</c>.</summary>
        internal static Sprite IconSprite(string icon)
        {
            if (string.IsNullOrEmpty(icon))
            {
                return null;
            }

            // No colon, or a colon at position 0, means there is no kind prefix and gives null.
            var colon = icon.IndexOf(':');
            if (colon <= 0)
            {
                return null;
            }

            // For example, "item:X" splits into kind "item" and name "X". Everything after the
            // first colon is the name, including further colons.
            var kind = icon.Substring(0, colon);
            var name = icon.Substring(colon + 1);
            try
            {
                switch (kind)
                {
                    case "skill":
                    {
                        // The skill is found by comparing the name with each skill definition's
                        // enum text. With no local player or no skills list, the result is null.
                        var skills = Player.m_localPlayer?.GetSkills();
                        if (skills?.m_skills != null)
                        {
                            foreach (var definition in skills.m_skills)
                            {
                                if (definition != null && definition.m_skill.ToString() == name)
                                {
                                    return definition.m_icon;
                                }
                            }
                        }

                        break;
                    }

                    case "item":
                    {
                        if (ObjectDB.instance == null)
                        {
                            break;
                        }

                        // A missing prefab or a missing ItemDrop component gives null through the
                        // null checks and null-conditional calls.
                        var prefab = ObjectDB.instance.GetItemPrefab(name);
                        var item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                        return item?.m_itemData?.GetIcon();
                    }

                    case "se":
                    {
                        if (ObjectDB.instance == null)
                        {
                            break;
                        }

                        // The status effect is looked up by the stable hash of its name.
                        return ObjectDB.instance.GetStatusEffect(name.GetStableHashCode())?.m_icon;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the game's lookups gives null, so a bad icon string never
                // breaks Build.
                return null;
            }

            return null;
        }

        /// <summary>A rune at every district's start except the root's.</summary>
        private static void StartMarks(TreeDef def)
        {
            var gui = Jotunn.Managers.GUIManager.Instance;
            foreach (var region in def.Regions)
            {
                // The root's start gets no rune; the medallion stands there.
                if (region.Start == def.Root)
                {
                    continue;
                }

                TreeStartDef start;
                // A district whose start id is missing from Starts gets no rune.
                if (!def.Starts.TryGetValue(region.Start, out start))
                {
                    continue;
                }

                // The rune scales with the start's radius. For example, the default start radius
                // 46 gives inner ≈ 35.9, a font size of 38 and a 71.8 x 71.8 box.
                var inner = Radius[start.Id] * 0.78f;
                var mark = MakeText(_content, RuneOf(region), new Vector2(start.X, start.Y),
                    Mathf.RoundToInt(inner * 1.05f), inner * 2f, inner * 2f, gui.NorseBold,
                    new Color(0.95f, 0.92f, 0.85f, 0.95f), true);
                mark.raycastTarget = false;
            }
        }

        private static void Names(TreeDef def)
        {
            var gui = Jotunn.Managers.GUIManager.Instance;
            foreach (var region in def.Regions)
            {
                var colour = RegionColour[region.Id];
                // Marks the root district, which gets no rim caption and has its start name pushed
                // 130 units lower to clear the medallion.
                var isStart = region.Start == def.Root;

                // A district's name and gloss sit out on its rim, shown only when
                // zoomed out. The root district has none there.
                if (!isStart)
                {
                    // The trailing arguments of AddLabel are: shown from zoom 0 up to below 0.6, a
                    // 420 x 40 box, and no drop. The big district name therefore only appears when
                    // zoomed out.
                    AddLabel(GreatTree.Text(region.Name, region.Id).ToUpperInvariant(),
                        Rim(def, region.Id), 26, gui.NorseBold,
                        Color.Lerp(colour, Color.white, 0.35f) * new Color(1f, 1f, 1f, 0.72f),
                        0f, 0.6f, 420f, 40f, 0f);
                    // The gloss sits 26 pixels below the name, in the same zoom window.
                    AddLabel(GreatTree.Text(region.Gloss, ""),
                        Rim(def, region.Id), 16, gui.AveriaSerif, new Color(0.8f, 0.82f, 0.9f, 0.7f),
                        0f, 0.6f, 420f, 26f, -26f);
                }

                TreeStartDef start;
                if (def.Starts.TryGetValue(region.Start, out start))
                {
                    // The district name under its start is shown from zoom 0.42 upward. The point
                    // is 0.8 of the start's radius below its centre.
                    AddLabel(GreatTree.Text(region.Name, region.Id),
                        new Vector2(start.X, start.Y - Radius[start.Id] * 0.8f - (isStart ? 130f : 0f)), 15,
                        gui.AveriaSerifBold, Color.Lerp(colour, Color.white, 0.35f), 0.42f, 99f, 240f, 24f, -14f);
                }
            }

            // Names under the notable and keystone towns.
            foreach (var node in def.Nodes)
            {
                // Only notables and keystones get captions here.
                if (node.Kind != "notable" && node.Kind != "keystone")
                {
                    continue;
                }

                // Ordinary towns carry no caption; their text is in the tip and the card.
                var name = GreatTree.NodeName(node);
                var gloss = GreatTree.NodeGloss(node);
                // The caption's chart point is the bottom edge of the town's hover radius.
                var at = new Vector2(node.MapX, node.MapY - Radius[node.Id]);

                // Names appear from zoom 0.8 and glosses from 0.95, 27 pixels lower, so close-up
                // views fill in detail in stages.
                AddLabel(name, at, 13, gui.AveriaSerifBold, new Color(0.95f, 0.9f, 0.8f, 1f),
                    0.8f, 99f, 170f, 20f, -12f);
                if (gloss.Length > 0)
                {
                    AddLabel(gloss, at, 11, gui.AveriaSerif, new Color(0.78f, 0.74f, 0.66f, 1f),
                        0.95f, 99f, 170f, 18f, -27f);
                }
            }

            // Per-cluster names along the way.
            var byCluster = new Dictionary<string, List<TreeNodeDef>>(StringComparer.Ordinal);
            foreach (var node in def.Nodes)
            {
                TreeClusterDef cluster;
                // Cluster captions skip clusters without icons, root clusters and star clusters,
                // the same clusters that get no centre emblem.
                if (!def.Clusters.TryGetValue(node.Cluster, out cluster) || cluster.Icon.Length == 0 ||
                    cluster.Id.StartsWith("roots_", StringComparison.Ordinal) ||
                    cluster.Id.IndexOf("_stars", StringComparison.Ordinal) >= 0)
                {
                    continue;
                }

                List<TreeNodeDef> nodes;
                if (!byCluster.TryGetValue(cluster.Id, out nodes))
                {
                    nodes = new List<TreeNodeDef>();
                    byCluster[cluster.Id] = nodes;
                }

                nodes.Add(node);
            }

            foreach (var pair in byCluster)
            {
                var cluster = def.Clusters[pair.Key];
                var position = Vector2.zero;
                foreach (var node in pair.Value)
                {
                    position += new Vector2(node.MapX, node.MapY);
                }

                // Placed 26 chart units below the cluster's centre, so the caption sits under the
                // emblem.
                position = position / pair.Value.Count + new Vector2(0f, -26f);
                // Cluster names show from zoom 0.42 and their glosses from 0.5, both in a
                // 180-pixel-wide box.
                AddLabel(GreatTree.Text(cluster.Name, cluster.Id), position, 15, gui.AveriaSerifBold,
                    new Color(0.96f, 0.86f, 0.62f, 1f), 0.42f, 99f, 180f, 22f, -6f);
                AddLabel(GreatTree.Text(cluster.Gloss, ""), position, 12, gui.AveriaSerif,
                    new Color(0.8f, 0.75f, 0.66f, 1f), 0.50f, 99f, 180f, 18f, -22f);
            }
        }

        private static void AddLabel(string text, Vector2 at, int size, Font font, Color colour,
            float from, float to, float width, float height, float drop)
        {
            // Empty or null text makes no label, so callers can pass an absent gloss without
            // checking it.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Created at the origin of the unscaled label layer; Place sets the real position each
            // time the camera moves.
            var made = MakeText(_labelLayer, text, Vector2.zero, size, width, height, font, colour, true);
            // From is inclusive and To exclusive in Place's visibility test.
            Labels.Add(new Label { Text = made, At = at, From = from, To = to, Drop = drop });
        }

        /// <summary>Uniform scale-to-fit, so text is never stretched.</summary>
        private static void FitText(Text text, int largest, int smallest)
        {
            // Best fit lets Unity shrink the text between the two sizes to fit its box.
            // Overflowing lines are then cut off, where MakeText would let them spill.
            text.resizeTextForBestFit = true;
            text.resizeTextMaxSize = largest;
            text.resizeTextMinSize = smallest;
            text.verticalOverflow = VerticalWrapMode.Truncate;
        }

        /// <summary>A button, remembered with the footer's parts.</summary>
        private static GameObject FooterButton(Transform parent, string value, Vector2 position, float width,
            Action action)
        {
            var go = Button(parent, value, position, width, action);
            // Each footer button is named by its index in FooterParts, which Frame clears before
            // rebuilding them.
            go.name = "Foot" + FooterParts.Count;
            FooterParts.Add((RectTransform)go.transform);
            return go;
        }

        private static Text MakeText(Transform parent, string value, Vector2 at, int size, float width,
            float height, Font font, Color colour, bool outline)
        {
            // Jotunn builds the text with centred anchors at the given position, with an optional
            // dark outline.
            var text = Jotunn.Managers.GUIManager.Instance.CreateText(value, parent,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), at, font, size, colour, outline,
                new Color(0f, 0f, 0f, 0.85f), width, height, false).GetComponent<Text>();
            text.alignment = TextAnchor.MiddleCenter;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            // Lines wrap inside the box width and may run past its height, so long text is never
            // cut off.
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.raycastTarget = false;
            return text;
        }

        /// <summary>
        /// The whole chart, coloured.
        /// </summary>
        /// <remarks>
        /// A take, a switch, a reset, a search or a change of mark size calls it,
        /// and it walks every road and town in the tree.
        /// </remarks>
        private static void Colour()
        {
            // Timed for the report in RebuildMs, because this walks every road and town.
            var stopwatch = Stopwatch.StartNew();
            var def = GreatTree.Def;
            var held = GreatTree.Held;

            // Sets replace List.Contains, which is linear.
            HaveSet.Clear();
            foreach (var id in held)
            {
                HaveSet.Add(id);
            }

            PlanSet.Clear();
            // The plan set marks towns in the loaded plan with blue rings below.
            foreach (var id in GreatTree.Plan)
            {
                PlanSet.Add(id);
            }

            HitSet.Clear();
            // The hit set marks search matches with a halo and a ring.
            foreach (var id in Hits)
            {
                HitSet.Add(id);
            }

            var have = HaveSet;
            var plan = PlanSet;
            var hits = HitSet;
            var start = GreatTree.StartId;
            // Small towns and road widths grow with the full step; notables and keystones with
            // ease.
            var scale = _ds;
            // ease grows more slowly than scale. For example, ds 1.5625 gives ease ≈ 1.34, so big
            // towns grow less than small ones when zoomed out.
            var ease = Mathf.Pow(scale, 0.65f);

            // The preview mesh is not cleared here; PreviewLines rebuilds it at the end with the
            // new scale.
            _lines.Clear();
            _litLines.Clear();
            _glowLines.Clear();
            _lines.Scale = scale;
            _litLines.Scale = scale;
            _glowLines.Scale = scale;
            _preview.Scale = scale;

            var dim = new Color(0.58f, 0.64f, 0.8f, 0.20f);
            var reachable = new Color(0.93f, 0.78f, 0.5f, 0.7f);
            var ghost = new Color(0.58f, 0.64f, 0.8f, 0.07f);

            // The guide circles and spokes go into _lines first, so they sit under every road in
            // the same mesh.
            foreach (var decor in DecorShapes)
            {
                _lines.Add(decor, ghost, 1f);
            }

            for (var e = 0; e < EdgeEnds.Count; e++)
            {
                var ends = EdgeEnds[e];
                // The start counts as taken, so roads leaving it light up or show as reachable
                // before anything else is held.
                var aDone = have.Contains(ends.Key) || ends.Key == start;
                var bDone = have.Contains(ends.Value) || ends.Value == start;
                if (aDone && bDone)
                {
                    // A lit road takes the colour of the end that is not the start, so roads out
                    // of the start take the colour of the district they lead into.
                    var toward = RegionOf(def, ends.Key == start ? ends.Value : ends.Key);
                    var lit = Color.Lerp(toward, Color.white, 0.12f);
                    _litLines.Add(EdgeShapes[e], new Color(lit.r, lit.g, lit.b, 0.85f), 2.2f);
                    _glowLines.Add(EdgeShapes[e], new Color(toward.r, toward.g, toward.b, 0.08f), 5f);
                }
                else if (aDone && Open(def, ends.Value) || bDone && Open(def, ends.Key))
                {
                    // Exactly one end taken, with the other end Open, marks a road the player can
                    // take next.
                    _lines.Add(EdgeShapes[e], reachable, 2f);
                }
                else
                {
                    // Every other road is the dim plan colour.
                    _lines.Add(EdgeShapes[e], dim, 1.1f);
                }
            }

            _halos.Clear();
            _fills.Clear();
            _rings.Clear();
            _gems.Clear();
            _gemRings.Clear();

            // The rings around the centre, in the colour of the chosen start's district.
            var startRegion = def.Starts.ContainsKey(start) ? def.Starts[start].Region : "";
            // A missing or root start region falls back to the beige default.
            var startColour = RegionColour.ContainsKey(startRegion ?? "")
                ? RegionColour[startRegion ?? ""]
                : new Color(0.84f, 0.8f, 0.71f, 1f);
            // The halo and the three rings around the medallion, in the colour of the chosen
            // start's district, fading outward.
            _halos.Add(Vector2.zero, 420f, new Color(startColour.r, startColour.g, startColour.b, 0.16f));
            _rings.Add(Vector2.zero, 156f, Color.Lerp(startColour, Color.white, 0.1f));
            _rings.Add(Vector2.zero, 166f, new Color(0.7f, 0.66f, 0.56f, 0.55f));
            _rings.Add(Vector2.zero, 178f, new Color(0.6f, 0.62f, 0.74f, 0.22f));

            // Four dark diamonds with a gilt collar around the centre, at top, right,
            // bottom and left.
            for (var corner = 0; corner < 4; corner++)
            {
                // Corner 0 gives (0, 172), 1 gives (172, 0), 2 gives (0, -172) and 3 gives (-172,
                // 0).
                var at = new Vector2(corner == 1 ? 172f : corner == 3 ? -172f : 0f,
                    corner == 0 ? 172f : corner == 2 ? -172f : 0f);
                _gems.Add(at, 15f, new Color(0.10f, 0.11f, 0.16f, 1f));
                _gemRings.Add(at, 19f, new Color(0.82f, 0.78f, 0.66f, 0.95f));
            }

            foreach (var node in def.Starts.Values)
            {
                // The root's centre is already drawn by the medal and the rings above.
                if (node.Id == def.Root)
                {
                    continue;
                }

                var at = Spots[node.Id];
                var inner = Radius[node.Id] * 0.78f;
                var tint = RegionOf(def, node.Id);
                // The start only counts as chosen once one has been picked, even if StartId is
                // already set.
                var chosen = node.Id == start && GreatTree.StartPicked;
                // The chosen start fills with its own tint, darkened; the others are mostly the
                // dark fill colour.
                _fills.Add(at, inner, chosen ? Color.Lerp(tint, Color.black, 0.2f) : Color.Lerp(tint, Fill, 0.7f));
                // The chosen start gets brighter rings and halo.
                _rings.Add(at, inner + 4f, chosen ? Color.Lerp(tint, Color.white, 0.3f) : Color.Lerp(tint, Pale, 0.4f));
                // The outer ring and the halo are more opaque for the chosen start.
                _rings.Add(at, inner + 14f, new Color(tint.r, tint.g, tint.b, chosen ? 0.6f : 0.25f));
                _halos.Add(at, inner + 46f, new Color(tint.r, tint.g, tint.b, chosen ? 0.5f : 0.2f));
            }

            // A dark ink, so the rings and diamonds lift off the chart.
            var ink = new Color(0.04f, 0.05f, 0.085f, 1f);
            foreach (var node in def.Nodes)
            {
                var at = Spots[node.Id];
                // The state decides the colours; the kind decides the shape and the size.
                var state = GreatTree.StateOf(node);
                var tint = RegionOf(def, node.Id);
                var key = node.Kind == "keystone";
                var notable = node.Kind == "notable";

                // face colours the visible mark, bodyColour the dark body behind it, and halo, if
                // any, a glow under it. Only owned and open towns get a halo.
                Color face, bodyColour;
                var halo = Color.clear;
                switch (state)
                {
                    case GreatTree.Spot.Owned:
                        face = Color.Lerp(tint, Color.white, 0.55f);
                        bodyColour = Color.Lerp(tint, Color.white, 0.15f);
                        halo = new Color(tint.r, tint.g, tint.b, 0.55f);
                        break;
                    case GreatTree.Spot.Open:
                        face = new Color(0.95f, 0.8f, 0.5f, 1f);
                        bodyColour = Color.Lerp(ink, tint, 0.35f);
                        halo = new Color(0.95f, 0.8f, 0.5f, 0.22f);
                        break;
                    case GreatTree.Spot.Short:
                        face = Color.Lerp(Pale, Bronze, 0.5f);
                        bodyColour = Color.Lerp(ink, tint, 0.2f);
                        break;
                    case GreatTree.Spot.Off:
                    case GreatTree.Spot.OffOwned:
                        face = DeadRed;
                        bodyColour = Color.Lerp(ink, DeadRed, 0.3f);
                        break;
                    default:
                        // Locked and any other states are pale with a trace of the district
                        // colour. Notables and keystones are more opaque than small towns.
                        face = Color.Lerp(Pale, tint, notable || key ? 0.2f : 0.32f);
                        face.a = notable || key ? 0.95f : 0.66f;
                        bodyColour = notable || key ? Color.Lerp(ink, tint, 0.10f) : Color.Lerp(ink, face, 0.42f);
                        break;
                }

                // Keystones are a dark diamond under two collars: one 6 units outside at full face
                // colour, one 5 units inside at 70% alpha.
                if (key)
                {
                    var size = 21f * ease;
                    _gems.Add(at, size, bodyColour);
                    // The collar, then the keystone's own tint inside it.
                    _gemRings.Add(at, size + 6f * ease, face);
                    _gemRings.Add(at, size - 5f * ease, new Color(face.r, face.g, face.b, face.a * 0.7f));
                    if (halo.a > 0f)
                    {
                        _halos.Add(at, size * 3f, halo);
                    }
                }
                else if (notable)
                {
                    // Notables are a filled disc with a face ring 3.5 units outside it.
                    var size = 12.5f * ease;
                    _fills.Add(at, size, bodyColour);
                    _rings.Add(at, size + 3.5f * ease, face);
                    if (halo.a > 0f)
                    {
                        _halos.Add(at, size * 3.2f, halo);
                    }
                }
                else
                {
                    // Small dots, a little larger when owned.
                    var size = (state == GreatTree.Spot.Owned ? 5.6f : 4.4f) * scale;
                    // Small towns are a dark disc with a face ring 2.8 units outside, scaled by
                    // the full step.
                    _fills.Add(at, size, bodyColour);
                    _rings.Add(at, size + 2.8f * scale, face);
                    if (halo.a > 0f)
                    {
                        _halos.Add(at, size * 4f, halo);
                    }
                }

                // The body radius for each kind, matching the sizes above; the plan and search
                // marks sit outside it.
                var body = key ? 21f * ease : notable ? 12.5f * ease : 4.4f * scale;
                // Owned towns get no plan ring, even when they are in the plan, since that part of
                // the plan is done.
                if (plan.Contains(node.Id) && state != GreatTree.Spot.Owned)
                {
                    _rings.Add(at, body + 10f * scale, PlanBlue);
                }

                // Search hits get both a halo and a ring, so they can be seen at any zoom.
                if (hits.Contains(node.Id))
                {
                    _halos.Add(at, body + 24f * scale, new Color(Found.r, Found.g, Found.b, 0.75f));
                    _rings.Add(at, body + 8f * scale, Found);
                }
            }

            // The emblems dim until their town or cluster is held.
            foreach (var pair in Icons)
            {
                // Keys with a leading "#" are cluster emblems and the rest are node badges, as set
                // up in IconsFor.
                if (pair.Key.StartsWith("#", StringComparison.Ordinal))
                {
                    // A cluster emblem is lit when any of its members is held.
                    var cluster = pair.Key.Substring(1);
                    var any = false;
                    foreach (var id in held)
                    {
                        // Looks through every held id for a member of the cluster and stops at the
                        // first one found.
                        if (def.Of(id)?.Cluster == cluster)
                        {
                            any = true;
                            break;
                        }
                    }

                    pair.Value.color = new Color(1f, 1f, 1f, any ? 0.85f : 0.4f);
                }
                else
                {
                    var bought = have.Contains(pair.Key);
                    // A badge is at full alpha when its own town is held, and 0.62 otherwise.
                    pair.Value.color = new Color(1f, 1f, 1f, bought ? 1f : 0.62f);
                }
            }

            // All eight meshes are marked dirty, so Unity rebuilds them from the lists just
            // filled.
            _lines.SetVerticesDirty();
            _litLines.SetVerticesDirty();
            _glowLines.SetVerticesDirty();
            _halos.SetVerticesDirty();
            _fills.SetVerticesDirty();
            _rings.SetVerticesDirty();
            _gems.SetVerticesDirty();
            _gemRings.SetVerticesDirty();
            // The preview is rebuilt last, after _preview.Scale was set above, so its width
            // matches the other roads.
            PreviewLines();
            RebuildMs = (float)stopwatch.Elapsed.TotalMilliseconds;
        }

        private static bool Open(TreeDef def, string id)
        {
            var node = def.Of(id);
            // True only for a real node whose state is Open. Starts and unknown ids give false.
            return node != null && GreatTree.StateOf(node) == GreatTree.Spot.Open;
        }

        /// <summary>
        /// True when the zoom needs marks of a different size. The road meshes bake
        /// their width into their vertices, so a new size has to rebuild them rather
        /// than merely scaling the map transform.
        /// </summary>
        private static bool Rescale()
        {
            // Returns true only when the step changes. Zoom changes within one step leave the
            // meshes alone and cost nothing.
            var wanted = DsFor(_zoom);
            if (Mathf.Approximately(wanted, _ds))
            {
                return false;
            }

            _ds = wanted;
            return true;
        }

        /// <summary>
        /// The road not yet taken, lit while the cursor is over a locked town
        /// that a path reaches. It sits on top of the normal road mesh.
        /// </summary>
        private static void PreviewLines()
        {
            // Nothing to draw into before Build has made the meshes.
            if (_preview == null)
            {
                return;
            }

            _preview.Clear();
            if (PreviewPath.Count > 0)
            {
                var start = GreatTree.StartId;
                // Built fresh from the held list for each call; Hover calls this only when the
                // hovered town or the version changes.
                var bought = new HashSet<string>(GreatTree.Held, StringComparer.Ordinal);
                for (var e = 0; e < EdgeEnds.Count; e++)
                {
                    var ends = EdgeEnds[e];
                    var inPath = PreviewPath.Contains(ends.Key);
                    var endsPath = PreviewPath.Contains(ends.Value);
                    var ownedA = bought.Contains(ends.Key) || ends.Key == start;
                    var ownedB = bought.Contains(ends.Value) || ends.Value == start;

                    // A road lights up when both ends are on the path, or one end is on the path
                    // and the other is held or the start. This shows the whole route, including
                    // its first step from owned ground.
                    if (!(inPath && endsPath || inPath && ownedB || endsPath && ownedA))
                    {
                        continue;
                    }

                    // The preview colour and width are fixed; the mesh's Scale applies the current
                    // mark size.
                    _preview.Add(EdgeShapes[e], new Color(1f, 0.92f, 0.66f, 0.95f), 3.2f);
                }
            }

            _preview.SetVerticesDirty();
        }

        /// <summary>Turn keys, sticks and the wheel into a smooth pan and zoom.</summary>
        private static void Steer()
        {
            // Capped at 0.1 s, so a long frame after a hitch does not throw the camera across the
            // map.
            var dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            var pan = Vector2.zero;
            var zoom = 0f;

            // While the search box is focused, the keys are text, not steering.
            var typing = _search != null && _search.isFocused;
            if (!typing)
            {
                // WASD and the arrow keys each add a unit direction. Opposite keys cancel out.
                if (Keys.Held(KeyCode.A) || Keys.Held(KeyCode.LeftArrow))
                {
                    pan.x -= 1f;
                }

                if (Keys.Held(KeyCode.D) || Keys.Held(KeyCode.RightArrow))
                {
                    pan.x += 1f;
                }

                if (Keys.Held(KeyCode.W) || Keys.Held(KeyCode.UpArrow))
                {
                    pan.y += 1f;
                }

                if (Keys.Held(KeyCode.S) || Keys.Held(KeyCode.DownArrow))
                {
                    pan.y -= 1f;
                }

                if (Keys.Held(KeyCode.KeypadPlus) || Keys.Held(KeyCode.Equals))
                {
                    zoom += 1f;
                }

                if (Keys.Held(KeyCode.KeypadMinus) || Keys.Held(KeyCode.Minus))
                {
                    zoom -= 1f;
                }
            }

            // In controller mode the left stick pans and the right stick's vertical axis zooms,
            // with dead zones of 0.2 and 0.25.
            var pad = ControllerUi.Active();
            if (pad)
            {
                // Stick reads are wrapped in a try, so an input failure only loses that frame's
                // stick input.
                try
                {
                    var x = ZInput.GetJoyLeftStickX();
                    // The vertical axis is negated before use, and the zoom axis likewise.
                    var y = -ZInput.GetJoyLeftStickY();
                    if (Mathf.Abs(x) > 0.2f)
                    {
                        pan.x += x;
                    }

                    if (Mathf.Abs(y) > 0.2f)
                    {
                        pan.y += y;
                    }

                    var zoomAxis = -ZInput.GetJoyRightStickY();
                    if (Mathf.Abs(zoomAxis) > 0.25f)
                    {
                        zoom += zoomAxis;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Pan input is subtracted, so pressing right moves the content left and the view
            // travels right over the chart.
            if (pan.sqrMagnitude > 0.01f)
            {
                _flying = false;
                // Diagonal input is clamped to length 1, so it is not faster. At dt 0.016 the pan
                // moves 900 * 0.016 = 14.4 pixels a frame.
                _pan -= Vector2.ClampMagnitude(pan, 1f) * 900f * dt;
            }

            if (Mathf.Abs(zoom) > 0.01f)
            {
                _flying = false;
                // Key and stick zoom scales about the view centre, by (1 + 1.6 dt) a frame; at dt
                // 0.016 that is ×1.0256.
                ZoomAround(Vector2.zero, _zoom * (1f + zoom * 1.6f * dt));
            }

            // Wheel zoom is local: the towns under the cursor stay under it.
            Vector2 point;
            var inside = MouseInView(out point);
            var wheel = 0f;
            try
            {
                // The game's wheel value is read first. When it is zero, the engine's raw scroll
                // delta is used instead.
                wheel = ZInput.GetMouseScrollWheel();
            }
            catch (Exception)
            {
            }

            if (Mathf.Abs(wheel) < 0.01f)
            {
                wheel = Input.mouseScrollDelta.y;
            }

            // Only scrolls over the chart area count. Scrolls over the cards are left to those
            // cards.
            if (inside && Mathf.Abs(wheel) > 0.01f && !OverCard(Input.mousePosition))
            {
                _flying = false;
                // While already wheeling, each notch scales the pending goal, not the current
                // zoom. For example, two quick notches from 0.5 aim at 0.5 * 1.24 * 1.24 ≈ 0.77,
                // clamped into the zoom range.
                _wheelGoal = Mathf.Clamp((_wheeling ? _wheelGoal : _zoom) * (wheel > 0f ? 1.24f : 1f / 1.24f), _minZoom, MaxZoom);
                _wheelPoint = point;
                _wheeling = true;
            }

            if (_wheeling)
            {
                // Closes about 16% of the remaining gap per frame at dt 0.016, and snaps onto the
                // goal once within 0.002.
                var z = Mathf.Lerp(_zoom, _wheelGoal, 1f - Mathf.Exp(-11f * dt));
                if (Mathf.Abs(z - _wheelGoal) < 0.002f)
                {
                    z = _wheelGoal;
                    _wheeling = false;
                }

                ZoomAround(_wheelPoint, z);
            }

            // Clicks and drags are handled after zoom, so a drag starts from this frame's pan;
            // Buttons follows with the keys and pad buttons.
            Mouse(inside, point);
            Buttons(pad);

            if (_flying)
            {
                // Flights ease exponentially, about 13% of the gap per frame at dt 0.016, and snap
                // once both zoom and pan are close.
                var t = 1f - Mathf.Exp(-9f * dt);
                _zoom = Mathf.Lerp(_zoom, _zoomGoal, t);
                _pan = Vector2.Lerp(_pan, _panGoal, t);
                if (Mathf.Abs(_zoom - _zoomGoal) < 0.002f && (_pan - _panGoal).sqrMagnitude < 0.5f)
                {
                    _zoom = _zoomGoal;
                    _pan = _panGoal;
                    _flying = false;
                }
            }

            // Every source of movement above ends in the same clamp, so no input can push the
            // chart off screen.
            Clamp();
        }

        /// <summary>Zoom keeping the chart point under the cursor still.</summary>
        private static void ZoomAround(Vector2 point, float zoom)
        {
            // Keeps the chart point under `point` still while the zoom changes. For example, point
            // (100, 0), pan 0 and zoom 0.5 mean chart x 200; at zoom 1 the pan becomes (-100, 0),
            // and chart x 200 still shows at 100.
            var clamped = Mathf.Clamp(zoom, _minZoom, MaxZoom);
            var chart = (point - _pan) / _zoom;
            _zoom = clamped;
            _pan = point - chart * _zoom;
        }

        /// <summary>
        /// Keep the chart on-screen: the pan reaches the Great Tree's extent less
        /// 30% of the view on either side.
        /// </summary>
        private static void Clamp()
        {
            // The reach is the tree's half size at this zoom, less 30% of the view, and never
            // negative. For example, half 1900 at zoom 0.21 gives 399 - 576, so horizontal pan is
            // pinned at 0, while vertically 399 - 324 allows ±75.
            var b = Bounds();
            var reachX = Mathf.Max(0f, b.xMax * _zoom - ViewWidth * 0.3f);
            var reachY = Mathf.Max(0f, b.yMax * _zoom - ViewHeight * 0.3f);
            _pan.x = Mathf.Clamp(_pan.x, -reachX, reachX);
            _pan.y = Mathf.Clamp(_pan.y, -reachY, reachY);
        }

        /// <summary>The cursor position in overlay coordinates, inside the map area only.</summary>
        private static bool MouseInView(out Vector2 local)
        {
            local = Vector2.zero;
            // In controller mode the mouse is ignored altogether; Hover uses the view centre
            // instead.
            if (_view == null || ControllerUi.Active())
            {
                return false;
            }

            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_view, Input.mousePosition, null, out local))
            {
                return false;
            }

            // Inside means within the view's width and between the lower edge of the header and
            // the upper edge of the footer, in coordinates centred on the view.
            return Mathf.Abs(local.x) <= ViewWidth * 0.5f &&
                   local.y <= ViewHeight * 0.5f - HeaderHeight &&
                   local.y >= FooterHeight - ViewHeight * 0.5f;
        }

        /// <summary>The cards sit above the chart, so a scroll and a click over one is theirs.</summary>
        private static bool OverCard(Vector2 screen)
        {
            // Only the detail and note cards are tested. The tip follows the cursor and never
            // catches clicks.
            foreach (var card in new[] { _detail, _note })
            {
                if (card != null && card.activeInHierarchy &&
                    RectTransformUtility.RectangleContainsScreenPoint((RectTransform)card.transform, screen, null))
                {
                    return true;
                }
            }

            return false;
        }

        private static void Mouse(bool inside, Vector2 mouse)
        {
            // Tested once, so the press and the release use the same answer for this frame.
            var overCard = OverCard(Input.mousePosition);
            if (Input.GetMouseButtonDown(0) && inside && !overCard)
            {
                // A press on the chart may become a click or a drag. The pan at the moment of the
                // press is kept so the drag can be applied as an offset.
                _dragging = true;
                _dragMoved = false;
                _dragFrom = mouse;
                _panFrom = _pan;
            }

            if (_dragging)
            {
                if (Input.GetMouseButton(0))
                {
                    var move = mouse - _dragFrom;
                    // 36 is 6 squared, so the pointer has to travel more than 6 pixels before a
                    // press counts as a drag. A drag also stops any flight or wheel zoom.
                    if (move.sqrMagnitude > 36f)
                    {
                        _dragMoved = true;
                        _flying = false;
                        _wheeling = false;
                    }

                    if (_dragMoved)
                    {
                        // The pan follows the pointer one to one from where the drag began.
                        _pan = _panFrom + move;
                    }
                }
                else
                {
                    _dragging = false;
                    if (!_dragMoved && inside && !overCard)
                    {
                        // On release without a drag, the town hovered on the previous frame is
                        // clicked. An empty hover clears the selection through Click.
                        Click(_hover);
                    }
                }
            }

            // A right click on a hovered town asks for a refund; TakeBack checks that it is
            // allowed.
            if (Input.GetMouseButtonDown(1) && inside && !overCard && _hover.Length > 0)
            {
                TakeBack(_hover);
            }
        }

        private static void Buttons(bool pad)
        {
            if (Keys.Down(KeyCode.Home) && (_search == null || !_search.isFocused))
            {
                Home(false);
            }

            // While the search box has focus, Enter jumps to the next hit and the return keeps
            // every other shortcut from firing. Backspace and Delete therefore edit the text
            // instead of refunding.
            if (_search != null && _search.isFocused)
            {
                // The other buttons must not fire while the player is typing a name.
                if (Keys.Down(KeyCode.Return) || Keys.Down(KeyCode.KeypadEnter))
                {
                    if (Hits.Count > 0)
                    {
                        NextHit();
                    }
                }

                return;
            }

            // F, or the pad's Y button, moves focus to the search box. The return skips the rest
            // of the shortcuts for this frame.
            if (Keys.Down(KeyCode.F) || Keys.Down(KeyCode.JoystickButton3) || Pad("JoyButtonY"))
            {
                if (_search != null)
                {
                    UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(_search.gameObject);
                    _search.ActivateInputField();
                }

                return;
            }

            // Tab walks through the search hits while the box is not focused.
            if (Keys.Down(KeyCode.Tab) && Hits.Count > 0)
            {
                NextHit();
            }

            if (pad)
            {
                // Pad A takes or selects the town under the cross, and X refunds it. The shoulders
                // jump to the next hit and go home.
                if (Keys.Down(KeyCode.JoystickButton0) || Pad("JoyButtonA"))
                {
                    Click(_hover);
                }
                else if (Keys.Down(KeyCode.JoystickButton2) || Pad("JoyButtonX"))
                {
                    TakeBack(_hover);
                }

                if (ControllerUi.RightShoulderPressed() && Hits.Count > 0)
                {
                    NextHit();
                }

                if (ControllerUi.LeftShoulderPressed())
                {
                    Home(false);
                }
            }

            // Enter and Delete act on the selected town, not the hovered one, so the keyboard
            // works on whatever the card shows.
            if (Keys.Down(KeyCode.Return) || Keys.Down(KeyCode.KeypadEnter))
            {
                Click(_selected);
            }

            if (Keys.Down(KeyCode.Delete) || Keys.Down(KeyCode.Backspace))
            {
                TakeBack(_selected);
            }
        }

        private static bool Pad(string name)
        {
            try
            {
                // A button name the input layer does not know counts as not pressed, instead of
                // throwing every frame.
                return Keys.ButtonDown(name);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void NextHit()
        {
            if (Hits.Count == 0)
            {
                return;
            }

            // _hitAt starts at -1 after each search, so the first press selects hit 0 and later
            // presses wrap back to the start.
            _hitAt = (_hitAt + 1) % Hits.Count;
            var id = Hits[_hitAt];
            Select(id);
            // Zooms in to at least 0.85, where notable names are shown, without zooming out when
            // already closer.
            FlyTo(id, Mathf.Max(_zoom, 0.85f));
        }

        /// <summary>
        /// Selects the town; an open town is then taken, and a locked one is taken
        /// along its path when that path is affordable. Starts and switching mode
        /// only select.
        /// </summary>
        private static void Click(string id)
        {
            var def = GreatTree.Def;
            if (def == null)
            {
                return;
            }

            // A click on empty chart clears both the selection and a pending start move.
            if (string.IsNullOrEmpty(id))
            {
                _selected = "";
                _moveArmed = "";
                Detail();
                return;
            }

            Select(id);
            // Starts and switching mode only select; choosing a start goes through the card's
            // button.
            if (def.Starts.ContainsKey(id) || _switching)
            {
                return;
            }

            var state = GreatTree.StateOf(def.Of(id));
            if (state == GreatTree.Spot.Open)
            {
                // An Open town is taken in one click.
                GreatTree.SendTake(id);
            }
            else if (state == GreatTree.Spot.Locked && GreatTree.Over == 0)
            {
                int cost;
                // A locked town is taken along its whole path only when not over the ceiling, a
                // path exists, and its total cost is positive and affordable. Detail's path button
                // checks the same things.
                if (GreatTree.PathFromHeld(id, out cost).Count > 0 && cost > 0 && cost <= GreatTree.Available)
                {
                    GreatTree.SendPath(id);
                }
            }
        }

        private static void TakeBack(string id)
        {
            var def = GreatTree.Def;
            var node = def == null ? null : def.Of(id);
            // Refunds go only to a real node that GreatTree allows to be taken back; anything else
            // is ignored.
            if (node != null && GreatTree.CanTakeBack(node))
            {
                GreatTree.SendBack(node.Id);
            }
        }

        /// <summary>
        /// Apply the camera, and move the captions only when it changed.
        /// </summary>
        private static void Place()
        {
            if (_content == null)
            {
                return;
            }

            // A zoom that crosses a size step recolours first, so the meshes are rebuilt with the
            // new widths before the scale is applied.
            if (_zoom != _placedZoom && Rescale() && _lines != null)
            {
                Colour();
            }

            if (_zoom != _placedZoom)
            {
                // Scale and position are only written when they changed, which spares the canvas a
                // rebuild on still frames.
                _content.localScale = new Vector3(_zoom, _zoom, 1f);
            }

            if (_pan != _placedPan)
            {
                _content.anchoredPosition = _pan;
            }

            _placedZoom = _zoom;
            _placedPan = _pan;

            if (_cross != null)
            {
                // The cross is shown only in controller mode, where it marks the picking point at
                // the view centre.
                _cross.SetActive(ControllerUi.Active());
            }

            // The captions are laid out again only when the camera moved since the last layout;
            // exact pan equality and an approximate zoom are enough.
            if (Mathf.Approximately(_shownZoom, _zoom) && _shownPan == _pan)
            {
                return;
            }

            _shownZoom = _zoom;
            _shownPan = _pan;

            // A caption is hidden once its point is more than 60 pixels past the side edges or 30
            // pixels past the top or bottom, so off-screen text is not drawn.
            var margin = ViewWidth * 0.5f + 60f;
            var depth = ViewHeight * 0.5f + 30f;
            foreach (var label in Labels)
            {
                var show = _zoom >= label.From && _zoom < label.To;
                // Chart to screen, plus the caption's pixel drop. For example, At (1000, 0), zoom
                // 0.5, pan (-200, 0) and drop -12 give (300, -12).
                var at = _pan + label.At * _zoom + new Vector2(0f, label.Drop);
                if (show && (Mathf.Abs(at.x) > margin || Mathf.Abs(at.y) > depth))
                {
                    show = false;
                }

                // SetActive is only called when visibility actually changes.
                if (label.Text.gameObject.activeSelf != show)
                {
                    label.Text.gameObject.SetActive(show);
                }

                if (show)
                {
                    label.Text.rectTransform.anchoredPosition = at;
                }
            }
        }

        /// <summary>What the cursor or stick is on, its path preview and its tip card.</summary>
        private static void Hover()
        {
            var hover = "";
            Vector2 mouse;
            var stick = ControllerUi.Active();
            if (stick)
            {
                // In controller mode the pick point is the view centre, where the cross is drawn.
                mouse = Vector2.zero;
            }
            else if (!MouseInView(out mouse) || OverCard(Input.mousePosition) || (_dragging && _dragMoved))
            {
                // Off the chart, over a card or mid-drag, the pointer gets a sentinel value that
                // no town can match, so nothing is hovered.
                mouse = new Vector2(float.MaxValue, float.MaxValue);
            }

            // The pick is redone only when the cursor or the camera moved.
            var unchanged = mouse == _hoverMouse && _pan == _hoverPan && _zoom == _hoverZoom;
            _hoverMouse = mouse;
            _hoverPan = _pan;
            _hoverZoom = _zoom;
            // An unchanged frame keeps the previous hover and skips the search over every town.
            if (unchanged)
            {
                hover = _hover;
            }
            else if (mouse.x < float.MaxValue)
            {
                // The pointer is turned into chart units, the same space as Spots and Radius.
                var chart = (mouse - _pan) / _zoom;
                var best = float.MaxValue;
                foreach (var node in Spots)
                {
                    // The hit radius is the town's own radius plus 6 screen pixels (26 with a
                    // stick), converted to chart units. For example, radius 12 at zoom 0.5 gives
                    // 12 + 12 = 24 units.
                    var half = Radius[node.Key] + (stick ? 26f : 6f) / _zoom;
                    var gap = node.Value.x - chart.x;
                    // A cheap test on x alone rejects most towns before the squared distance is
                    // computed.
                    if (gap > half || gap < -half)
                    {
                        continue;
                    }

                    var distance = (node.Value - chart).sqrMagnitude;
                    // Within reach, the nearest town wins, so overlapping hit areas go to the
                    // closer centre.
                    if (distance < half * half && distance < best)
                    {
                        best = distance;
                        hover = node.Key;
                    }
                }
            }

            // The hover ring only moves when the hovered town changes.
            if (hover != _hover)
            {
                _hover = hover;
                MarkHover();
            }

            // The path preview is worked out again for a new hover or a new build. Only locked
            // towns outside switching mode get one.
            if (_previewFor != _hover || _tipVersion != GreatTree.ViewVersion)
            {
                _previewFor = _hover;
                PreviewPath.Clear();
                _previewCost = -1;
                var node = GreatTree.Def?.Of(_hover);
                if (node != null && !_switching && GreatTree.StateOf(node) == GreatTree.Spot.Locked)
                {
                    int cost;
                    var path = GreatTree.PathFromHeld(node.Id, out cost);
                    if (path.Count > 0)
                    {
                        PreviewPath.UnionWith(path);
                        // _previewCost is read by Tip below, which runs in the same frame because
                        // it uses the same triggers.
                        _previewCost = cost;
                    }
                }

                // Only the preview mesh is rebuilt, not the whole chart.
                PreviewLines();
            }

            if (_tipFor != _hover || _tipVersion != GreatTree.ViewVersion)
            {
                // Tip has to follow the preview, because it prints the cost that was just worked
                // out.
                Tip();
            }

            if (_tip != null && !stick && mouse.x < float.MaxValue)
            {
                var rect = (RectTransform)_tip.transform;
                var size = rect.sizeDelta;
                // The tip goes 24 pixels to the right of the pointer, and flips to the left when
                // it would cross the right edge of the view.
                var x = mouse.x + 24f + size.x * 0.5f;
                if (x + size.x * 0.5f > ViewWidth * 0.5f)
                {
                    x = mouse.x - 24f - size.x * 0.5f;
                }

                // Then it is kept from crossing the left edge as well.
                x = Mathf.Max(x, size.x * 0.5f - ViewWidth * 0.5f);

                // Below the cursor when there is room, clamped to the map area.
                var bottom = FooterHeight - ViewHeight * 0.5f + size.y * 0.5f + 28f;
                var top = ViewHeight * 0.5f - HeaderHeight - size.y * 0.5f;
                // The tip's centre sits 20 pixels below the pointer, kept at least 28 pixels above
                // the footer and below the header. When the tip is too tall for both, the header
                // limit wins.
                var y = Mathf.Clamp(mouse.y - 20f - size.y * 0.5f, Mathf.Min(bottom, top), top);
                rect.anchoredPosition = new Vector2(x, y);
            }
            else if (_tip != null && stick)
            {
                var rect = (RectTransform)_tip.transform;
                // In controller mode the tip sits at a fixed place just right of and below the
                // view centre, next to the cross.
                rect.anchoredPosition = new Vector2(30f + rect.sizeDelta.x * 0.5f,
                    -20f - rect.sizeDelta.y * 0.5f);
            }
        }

        /// <summary>The ring on the town under the cursor or the stick, hidden when nothing is hovered.</summary>
        private static void MarkHover()
        {
            // Called from Hover before Build has made the ring, it does nothing.
            if (_hoverMark == null)
            {
                return;
            }

            Vector2 at;
            if (_hover.Length == 0 || !Spots.TryGetValue(_hover, out at))
            {
                _hoverMark.gameObject.SetActive(false);
                return;
            }

            // The ring's diameter is the hit radius plus 9, doubled, and grown by ds^0.6. For
            // example, radius 12 at ds 1 gives a 42-unit ring.
            var size = (Radius[_hover] + 9f) * 2f * Mathf.Pow(_ds, 0.6f);
            _hoverMark.sizeDelta = Vector2.one * size;
            _hoverMark.anchoredPosition = at;
            _hoverMark.gameObject.SetActive(true);
        }

        /// <summary>
        /// The tip is built once when the hovered town or the build changes, and
        /// only moved while the cursor travels.
        /// </summary>
        private static void Tip()
        {
            // The tip is always destroyed and, if anything is hovered, built again; Hover calls
            // this only when the town or the version changes.
            _tipFor = _hover;
            _tipVersion = GreatTree.ViewVersion;
            if (_tip != null)
            {
                UnityEngine.Object.Destroy(_tip);
                _tip = null;
            }

            var def = GreatTree.Def;
            if (def == null || _hover.Length == 0 || _overlay == null)
            {
                return;
            }

            var gui = Jotunn.Managers.GUIManager.Instance;
            var lines = new List<KeyValuePair<string, Color>>();
            string title;
            string gloss;

            var node = def.Of(_hover);
            if (node != null)
            {
                title = GreatTree.NodeName(node);
                gloss = GreatTree.NodeGloss(node);
                // The kind line uses the keystone and notable texts, with every other kind counted
                // as small.
                var kind = Loc.T(node.Kind == "keystone" ? "t21_kind_keystone" :
                    node.Kind == "notable" ? "t21_kind_notable" : "t21_kind_small");
                lines.Add(new KeyValuePair<string, Color>(kind + "   " + GreatTree.RegionName(node.Region),
                    new Color(0.82f, 0.76f, 0.66f, 1f)));

                // Each stat line's flag picks the drawback colour when true and the plain beige
                // when false.
                foreach (var line in GreatTree.StatLines(node))
                {
                    lines.Add(new KeyValuePair<string, Color>(line.Key, line.Value ? Drawback : gui.ValheimBeige));
                }

                lines.Add(new KeyValuePair<string, Color>(Status(node), new Color(0.9f, 0.84f, 0.7f, 1f)));

                // A reachable locked town shows the steps to it. When the points cover that cost
                // and the build is within its ceiling, a second line offers the path as a click.
                if (_previewCost > 0)
                {
                    lines.Add(new KeyValuePair<string, Color>(
                        Loc.T("tpoe_ui_away", _previewCost.ToString(CultureInfo.InvariantCulture)),
                        new Color(1f, 0.9f, 0.62f, 1f)));
                    if (_previewCost <= GreatTree.Available && GreatTree.Over == 0)
                    {
                        lines.Add(new KeyValuePair<string, Color>(
                            Loc.T("tpoe_ui_take_path", _previewCost.ToString(CultureInfo.InvariantCulture)), Gold));
                    }
                }
                else if (GreatTree.StateOf(node) == GreatTree.Spot.Locked)
                {
                    lines.Add(new KeyValuePair<string, Color>(Loc.T("tpoe_ui_no_path"),
                        new Color(0.8f, 0.7f, 0.6f, 1f)));
                }

                // The refund line shows the price, or a free variant when the price is zero or
                // less.
                if (GreatTree.CanTakeBack(node))
                {
                    var back = GreatTree.BackPrice(node);
                    lines.Add(new KeyValuePair<string, Color>(
                        back > 0
                            ? Loc.T("tpoe_ui_right_back", back.ToString(CultureInfo.InvariantCulture))
                            : Loc.T("tpoe_ui_right_back_free"),
                        new Color(0.85f, 0.8f, 0.7f, 1f)));
                }
            }
            else
            {
                TreeStartDef start;
                // A hovered id that is neither a node nor a start gets no tip.
                if (!def.Starts.TryGetValue(_hover, out start))
                {
                    return;
                }

                var where = def.RegionDef(start.Region);
                title = where != null ? GreatTree.Text(where.Name, where.Id) : start.Id;
                gloss = where != null ? GreatTree.Text(where.Gloss, "") : "";
                if (where != null)
                {
                    lines.Add(new KeyValuePair<string, Color>(GreatTree.Text(where.Blurb, ""), gui.ValheimBeige));
                }

                lines.Add(new KeyValuePair<string, Color>(StartStatus(start.Id), new Color(0.9f, 0.84f, 0.7f, 1f)));
            }

            // The height is 64 for the title and padding, 20 more for a gloss, plus each line's
            // estimated wrapped height, so the card fits its text.
            var width = 330f;
            var height = 64f + (gloss.Length > 0 ? 20f : 0f);
            foreach (var line in lines)
            {
                height += LineHeight(line.Key, width);
            }

            var go = Layer("Tip", _overlay, new Vector2(width, height), Vector2.zero).gameObject;
            _tip = go;
            var background = go.AddComponent<Image>();
            background.sprite = Round;
            background.type = Image.Type.Sliced;
            background.color = Card;
            background.raycastTarget = false;

            var edge = Layer("Edge", go.GetComponent<RectTransform>(), new Vector2(width, height), Vector2.zero);
            var frame = edge.gameObject.AddComponent<Image>();
            frame.sprite = RingSprite;
            frame.type = Image.Type.Sliced;
            frame.color = new Color(0.7f, 0.55f, 0.32f, 0.9f);
            frame.raycastTarget = false;

            // The text is laid out from the top of the card downward, keeping a running y.
            var y = height * 0.5f - 22f;
            MakeText(go.transform, title, new Vector2(0f, y), 19, width - 20f, 26f,
                gui.AveriaSerifBold, gui.ValheimOrange, true);
            y -= 22f;
            if (gloss.Length > 0)
            {
                MakeText(go.transform, gloss, new Vector2(0f, y), 14, width - 20f, 20f, gui.AveriaSerif,
                    new Color(0.85f, 0.8f, 0.7f, 1f), true).fontStyle = FontStyle.Italic;
                y -= 20f;
            }

            // A 6-pixel gap separates the heading from the lines.
            y -= 6f;
            foreach (var line in lines)
            {
                var lineHeight = LineHeight(line.Key, width);
                MakeText(go.transform, line.Key, new Vector2(0f, y - lineHeight * 0.5f + 9f), 14,
                    width - 24f, lineHeight, gui.AveriaSerif, line.Value, true);
                y -= lineHeight;
            }
        }

        /// <summary>
        /// Vertical room for a caption at this width, estimated from a character
        /// count per line.
        /// </summary>
        private static float LineHeight(string text, float width)
        {
            // Estimates about 7.2 pixels per character. For example, width 360 fits 336 / 7.2 ≈ 47
            // characters a line, so a 100-character line needs 3 lines and 19 * 3 + 2 = 59 pixels.
            // An empty part still counts as one line.
            var fit = Mathf.Max(10, Mathf.RoundToInt((width - 24f) / 7.2f));
            var lines = 0;
            foreach (var part in (text ?? "").Split('\n'))
            {
                lines += Mathf.Max(1, Mathf.CeilToInt(part.Length / (float)fit));
            }

            return 19f * lines + 2f;
        }

        private static string Status(TreeNodeDef node)
        {
            // Maps each state to one status line. States not listed, such as Open, fall to the
            // default text with the cost.
            switch (GreatTree.StateOf(node))
            {
                case GreatTree.Spot.Owned:
                    return Loc.T("t21_ui_owned");
                case GreatTree.Spot.OffOwned:
                    return Loc.T("t21_ui_off_owned");
                case GreatTree.Spot.Off:
                    return Loc.T("t21_ui_off");
                case GreatTree.Spot.Needs:
                    string feature;
                    return Loc.T("t21_ui_needs",
                        GreatTree.Text(GreatTree.Def.Features.TryGetValue(node.Needs, out feature) ? feature : "", node.Needs));
                case GreatTree.Spot.Bosses:
                    return Loc.T("t21_ui_bosses", node.Bosses.ToString(CultureInfo.InvariantCulture));
                case GreatTree.Spot.Locked:
                    return Loc.T("tpoe_ui_locked", node.Cost.ToString(CultureInfo.InvariantCulture));
                case GreatTree.Spot.Short:
                    return Loc.T("t21_ui_short", node.Cost.ToString(CultureInfo.InvariantCulture),
                        GreatTree.Available.ToString(CultureInfo.InvariantCulture));
                default:
                    return Loc.T("tpoe_ui_open", node.Cost.ToString(CultureInfo.InvariantCulture));
            }
        }

        private static string StartStatus(string start)
        {
            var def = GreatTree.Def;
            // This start is held when it is the current one and either was picked or is the root.
            // Otherwise the text says whether choosing it is free, which it is while nothing is
            // held, or resets the build.
            if (start == GreatTree.StartId && (GreatTree.StartPicked || start == def.Root))
            {
                return Loc.T("tpoe_ui_held_start");
            }

            return GreatTree.Held.Count == 0
                ? Loc.T("tpoe_ui_start_free")
                : Loc.T("tpoe_ui_start_reset");
        }

        private static Image Bar(Transform parent, string name, Vector2 at, Vector2 size, Color colour)
        {
            var image = Layer(name, parent, size, at).gameObject.AddComponent<Image>();
            image.color = colour;
            // Bars catch clicks by default, so the header and footer bands absorb presses instead
            // of letting them reach the chart; the thin edges below turn that off.
            image.raycastTarget = true;
            return image;
        }

        /// <summary>
        /// The header, the footer and the buttons: everything whose size depends on
        /// the window.
        /// </summary>
        private static void Frame()
        {
            // Nothing is laid out before Build creates the frame layer.
            if (_frame == null)
            {
                return;
            }

            // Everything but the search box and its hit count is torn down and rebuilt.
            for (var i = _frame.transform.childCount - 1; i >= 0; i--)
            {
                // The search box and the hit count are kept, so a rebuild does not lose focus or
                // typed text while the player types.
                var child = _frame.transform.GetChild(i).gameObject;
                if (_search != null && child == _search.gameObject)
                {
                    continue;
                }

                if (_hitsText != null && child == _hitsText.gameObject)
                {
                    continue;
                }

                UnityEngine.Object.Destroy(child);
            }

            var gui = Jotunn.Managers.GUIManager.Instance;
            var bar = _frame.transform;

            HeaderParts.Clear();
            FooterParts.Clear();

            // Edges of the view in frame coordinates, which are centred on the view.
            var top = ViewHeight * 0.5f;
            var left = -ViewWidth * 0.5f;
            var right = ViewWidth * 0.5f;

            var bandFill = new Color(0.015f, 0.022f, 0.045f, 0.55f);
            var bandEdge = new Color(0.55f, 0.6f, 0.78f, 0.28f);

            Bar(bar, "HeaderBar", new Vector2(0f, top - HeaderHeight * 0.5f), new Vector2(ViewWidth, HeaderHeight), bandFill);
            var bandBorder = Bar(bar, "HeaderEdge", new Vector2(0f, top - HeaderHeight), new Vector2(ViewWidth, 1.5f), bandEdge);
            bandBorder.raycastTarget = false;
            Bar(bar, "FooterBar", new Vector2(0f, FooterHeight * 0.5f - top), new Vector2(ViewWidth, FooterHeight), bandFill);
            var footerBorder = Bar(bar, "FooterEdge", new Vector2(0f, FooterHeight - top), new Vector2(ViewWidth, 1.5f), bandEdge);
            footerBorder.raycastTarget = false;

            var gold = new Color(0.94f, 0.84f, 0.58f, 1f);
            var pale = new Color(0.82f, 0.85f, 0.94f, 1f);
            // The title spans from 24 pixels inside the left edge to 294 pixels in, left-aligned.
            var title = MakeText(bar, Loc.T("tpoe_ui_title"), new Vector2(left + 24f + 135f, top - 22f), 30,
                270f, 40f, gui.NorseBold, gold, false);
            title.name = "Title";
            HeaderParts.Add(title.rectTransform);
            title.alignment = TextAnchor.MiddleLeft;
            var tally = GreatTree.Tally;
            var start = GreatTree.StartRegion;
            // The start text appears once a start is picked or anything is held; before that, the
            // line says that no start is chosen.
            var begin = GreatTree.StartPicked || GreatTree.Held.Count > 0
                ? Loc.T("tpoe_ui_start_is", GreatTree.RegionName(start))
                : Loc.T("tpoe_ui_no_start");
            var summary = Loc.T("t21_ui_points", GreatTree.Available.ToString(CultureInfo.InvariantCulture)) + "      " +
                          Loc.T("t21_ui_spent", GreatTree.Spent.ToString(CultureInfo.InvariantCulture),
                              tally.Earned.ToString(CultureInfo.InvariantCulture)) + "      " + begin;

            // The right column keeps its place on a wide window and yields to the
            // points line when there is less room, instead of reading over it.
            var searchWidth = Mathf.Clamp(ViewWidth * 0.18f, 180f, 300f);
            var leftAt = left + 24f + 280f;
            // For example, at 1920 wide the right column is clamp(345.6, 180, 300) = 300, leftAt
            // is -656, and the points line gets 960 - 152 - 300 + 656 = 1164 pixels.
            var width = Mathf.Max(200f, right - 152f - searchWidth - leftAt);
            var line = MakeText(bar, summary, new Vector2(leftAt + width * 0.5f, top - 19f), 17, width, 26f,
                gui.AveriaSerifBold, pale, false);
            line.alignment = TextAnchor.MiddleLeft;
            line.name = "Points";
            FitText(line, 17, 10);
            HeaderParts.Add(line.rectTransform);

            var cap = GreatTree.LevelTop();
            // At or past the top level, the level is shown capped. Below it, the line shows the
            // level, the need for the next one and the skill total.
            var level = GreatTree.Level >= cap
                ? Loc.T("t21_ui_level_top", Math.Min(GreatTree.Level, cap).ToString(CultureInfo.InvariantCulture))
                : Loc.T("t21_ui_level", GreatTree.Level.ToString(CultureInfo.InvariantCulture),
                    GreatTree.NextLevelNeed().ToString(CultureInfo.InvariantCulture),
                    UpgradeTree.SkillTotal(Player.m_localPlayer).ToString(CultureInfo.InvariantCulture));
            var ceiling = tally.NextCeiling > tally.Ceiling
                ? Loc.T("t21_ui_ceiling", tally.Ceiling.ToString(CultureInfo.InvariantCulture),
                    tally.NextCeiling.ToString(CultureInfo.InvariantCulture))
                : Loc.T("t21_ui_ceiling_top", tally.Ceiling.ToString(CultureInfo.InvariantCulture));
            // Being over the ceiling replaces the ceiling text with the over-limit warning, which
            // matches why Click and Detail refuse path takes in that state.
            if (GreatTree.Over > 0)
            {
                ceiling = Loc.T("t21_ui_over", GreatTree.Over.ToString(CultureInfo.InvariantCulture));
            }

            var second = MakeText(bar, level + "      " + ceiling, new Vector2(leftAt + width * 0.5f, top - 45f), 13, width,
                22f, gui.AveriaSerif, new Color(0.62f, 0.67f, 0.8f, 1f), false);
            second.alignment = TextAnchor.MiddleLeft;
            second.name = "Level";
            FitText(second, 13, 9);
            HeaderParts.Add(second.rectTransform);

            // The close button sits 70 pixels in from the right edge, in the middle of the header
            // band.
            var closer = Button(bar, Loc.T("t21_ui_close"), new Vector2(right - 70f, top - HeaderHeight * 0.5f), 110f,
                Close);
            closer.name = "Close";
            HeaderParts.Add((RectTransform)closer.transform);

            // The search box is only created when none survives. After that it is only moved and
            // resized.
            if (_search == null)
            {
                var box = gui.CreateInputField(bar, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                    new Vector2(right - 152f - searchWidth * 0.5f, top - HeaderHeight * 0.5f), InputField.ContentType.Standard,
                    Loc.T("tpoe_ui_search"), 16, searchWidth, 34f);
                var input = box.GetComponent<Image>();
                if (input != null)
                {
                    input.color = new Color(0.05f, 0.07f, 0.12f, 1f);
                }

                _search = box.GetComponent<InputField>();
                if (_search != null)
                {
                    // The box starts with the kept query, so a search carries over across opens.
                    _search.text = _query;
                    // Every keystroke searches again and recolours, because FindHits calls Colour
                    // once the meshes exist.
                    _search.onValueChanged.AddListener(delegate(string text)
                    {
                        _query = text ?? "";
                        FindHits();
                    });
                }

                // The hit count sits just under the header, centred under the search box.
                _hitsText = MakeText(bar, "", new Vector2(right - 152f - searchWidth * 0.5f, top - HeaderHeight - 14f), 13, 300f, 20f,
                    gui.AveriaSerif, pale, true);
            }

            // A surviving box is resized and moved to the new column width and position on every
            // Frame.
            if (_search != null)
            {
                var rect = (RectTransform)_search.transform;
                rect.sizeDelta = new Vector2(searchWidth, 34f);
                rect.anchoredPosition = new Vector2(right - 152f - searchWidth * 0.5f, top - HeaderHeight * 0.5f);
                rect.name = "Search";
                HeaderParts.Add(rect);
            }

            HitsText();

            // The footer buttons share the window's width evenly.
            var bottom = FooterHeight * 0.5f - top;
            // The count covers reset, copy and paste, plus switch when allowed, follow and clear
            // when a plan is loaded, and the two buttons at the right.
            var buttonCount = 3 + (AdminPanel.TreeSwitchAllowed ? 1 : 0) + (GreatTree.Plan.Count > 0 ? 2 : 0) + 2;
            // All footer buttons share one width, kept between 90 and 205. For example, 1920 wide
            // with 5 buttons gives (1860 - 24) / 5 = 367, capped to 205; 1280 wide with 8 gives
            // (1220 - 48) / 8 = 146.5.
            var buttonWidth = Mathf.Clamp((ViewWidth - 40f - 20f - 8f * (buttonCount - 2)) / buttonCount, 90f, 205f);
            var step = buttonWidth + 8f;
            var x = left + 20f + buttonWidth * 0.5f;

            if (AdminPanel.TreeSwitchAllowed)
            {
                // Switching mode toggles here and redraws the footer and the card, so the card
                // shows the switch button instead of take and refund.
                FooterButton(bar, _switching ? Loc.T("t21_ui_switch_done") : Loc.T("t21_ui_switch"),
                    new Vector2(x, bottom), buttonWidth, delegate { _switching = !_switching; Frame(); Detail(); });
                x += step;
            }

            // The wait is shown in minutes rounded up, at least 1. For example, 61 s gives (61 +
            // 59) / 60 = 2, and 30 s gives 1.
            var wait = GreatTree.ResetSecondsLeft();
            var reset = _resetArmed > 0f
                ? Loc.T("t21_ui_reset_sure")
                : GreatTree.FreeResetLeft
                    ? Loc.T("t21_ui_reset_free")
                    : wait > 0
                        ? Loc.T("t21_ui_reset_wait", Math.Max(1L, (wait + 59) / 60).ToString(CultureInfo.InvariantCulture))
                        : Loc.T("t21_ui_reset", GreatTree.ResetPrice.ToString(CultureInfo.InvariantCulture));
            // The first press arms the button for four seconds and shows the confirm text; a
            // second press within that time sends the reset. Tick disarms it when the time runs
            // out.
            FooterButton(bar, reset, new Vector2(x, bottom), buttonWidth, delegate
            {
                if (_resetArmed > 0f)
                {
                    _resetArmed = 0f;
                    GreatTree.SendReset();
                }
                else
                {
                    _resetArmed = Time.unscaledTime + 4f;
                }

                Frame();
            });
            x += step;
            FooterButton(bar, Loc.T("t21_ui_copy"), new Vector2(x, bottom), buttonWidth, delegate
            {
                // The build code goes to the system clipboard.
                UnityEngine.GUIUtility.systemCopyBuffer = GreatTree.CurrentCode();
                GreatTree.Tell(Loc.T("t21_msg_code_copied"));
            });
            x += step;
            FooterButton(bar, Loc.T("t21_ui_paste"), new Vector2(x, bottom), buttonWidth, Paste);
            x += step;
            // Follow and clear only exist while a plan is loaded; they take the next two footer
            // slots.
            if (GreatTree.Plan.Count > 0)
            {
                FooterButton(bar, Loc.T("t21_ui_follow"), new Vector2(x, bottom), buttonWidth, GreatTree.SendFollow);
                FooterButton(bar, Loc.T("t21_ui_clear_plan"), new Vector2(x + step, bottom), buttonWidth,
                    delegate { GreatTree.SetPlan(null); });
            }

            // Sources and Home are laid out from the right edge leftward, one step apart.
            var rightX = right - 20f - buttonWidth * 0.5f;
            FooterButton(bar, Loc.T("t21_ui_sources"), new Vector2(rightX, bottom), buttonWidth,
                delegate { _sources = !_sources; _selected = _sources ? "" : _selected; Detail(); });
            FooterButton(bar, Loc.T("tpoe_ui_home"), new Vector2(rightX - step, bottom), buttonWidth,
                delegate { Home(false); });

            // A plate behind the shortcut line, so it stays legible over the field.
            var plate = Bar(bar, "HintPlate", new Vector2(0f, bottom + 42f),
                new Vector2(ViewWidth, 24f), new Color(0.015f, 0.022f, 0.045f, 0.55f));
            plate.raycastTarget = false;
            // The shortcut line shows controller hints or mouse and key hints, depending on the
            // active input, and is rewritten on each Frame.
            var hint = MakeText(bar, ControllerUi.Active()
                    ? Loc.T("tpoe_ui_pad")
                    : Loc.T("tpoe_ui_mouse") + " " + Loc.T("tpoe_ui_keys"), new Vector2(0f, bottom + 42f), 13,
                ViewWidth - 40f, 20f, gui.AveriaSerif,
                new Color(0.62f, 0.67f, 0.8f, 0.85f), true);
            hint.raycastTarget = false;
        }

        /// <summary>Put the search hit count into its field, or clear it.</summary>
        private static void HitsText()
        {
            if (_hitsText != null)
            {
                // A blank query shows no count, even though Hits is also empty then.
                _hitsText.text = _query.Trim().Length > 0
                    ? Loc.T("tpoe_ui_search_hits", Hits.Count.ToString(CultureInfo.InvariantCulture))
                    : "";
            }
        }

        /// <summary>Load a pasted tree code into the plan.</summary>
        private static void Paste()
        {
            var def = GreatTree.Def;
            // The clipboard text is read, with null treated as an empty string before decoding.
            var code = UnityEngine.GUIUtility.systemCopyBuffer ?? "";
            List<string> plan;
            int unknown;
            string reason;
            // A missing definition or a code that does not decode shows one message and leaves the
            // plan untouched.
            if (def == null || !TreeModel.Decode(def, code, out plan, out unknown, out reason))
            {
                GreatTree.Tell(Loc.T("t21_msg_code_bad"));
                return;
            }

            GreatTree.SetPlan(plan);
            var text = Loc.T("t21_msg_code_loaded", plan.Count.ToString(CultureInfo.InvariantCulture));
            // Entries the decoder could not place are reported after the loaded count.
            if (unknown > 0)
            {
                text += "\n" + Loc.T("t21_msg_code_unknown", unknown.ToString(CultureInfo.InvariantCulture));
            }

            GreatTree.Tell(text);
        }

        /// <summary>Every town whose name, gloss, stat or cluster contains the query.</summary>
        private static void FindHits()
        {
            Hits.Clear();
            _hitAt = -1;
            var def = GreatTree.Def;
            // The query is trimmed and lower-cased. Fewer than 2 characters finds nothing, which
            // clears the hits.
            var query = (_query ?? "").Trim().ToLowerInvariant();
            if (def != null && query.Length >= 2)
            {
                foreach (var node in def.Nodes)
                {
                    if (Matches(def, node, query))
                    {
                        Hits.Add(node.Id);
                    }
                }
            }

            HitsText();
            // The chart is recoloured only when the meshes exist, since the search box can fire
            // before Build has finished.
            if (_halos != null)
            {
                Colour();
            }
        }

        /// <summary>Loose on purpose, so a search finds a town carrying the word anywhere.</summary>
        private static bool Matches(TreeDef def, TreeNodeDef node, string query)
        {
            // Each test lower-cases both sides with invariant rules; the cheapest test, the id,
            // comes first, and the first match returns.
            if (node.Id.ToLowerInvariant().Contains(query))
            {
                return true;
            }

            if (GreatTree.NodeName(node).ToLowerInvariant().Contains(query) ||
                GreatTree.NodeGloss(node).ToLowerInvariant().Contains(query))
            {
                return true;
            }

            if (GreatTree.ClusterName(node).ToLowerInvariant().Contains(query) ||
                GreatTree.RegionName(node.Region).ToLowerInvariant().Contains(query))
            {
                return true;
            }

            foreach (var line in GreatTree.StatLines(node))
            {
                if (line.Key.ToLowerInvariant().Contains(query))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A card when an old build waits to be rebuilt or dropped, or when no
        /// start has been chosen yet.
        /// </summary>
        private static void Note()
        {
            // The note is rebuilt from scratch each time, since Refresh calls this after every
            // change.
            if (_note != null)
            {
                UnityEngine.Object.Destroy(_note);
                _note = null;
            }

            if (_overlay == null)
            {
                return;
            }

            // A pending old build takes priority. The start prompt only appears when there is no
            // old build, no picked start and nothing held.
            var moved = GreatTree.OldBuild.Count > 0;
            var startless = !moved && !GreatTree.StartPicked && GreatTree.Held.Count == 0;
            if (!moved && !startless)
            {
                return;
            }

            var gui = Jotunn.Managers.GUIManager.Instance;
            var width = 640f;
            var height = moved ? 150f : 96f;
            // For example, at 1080 high the old-build note centres at 540 - 66 - 100 = 374 and the
            // start prompt at 540 - 132 = 408.
            var go = Layer("Note", _overlay, new Vector2(width, height),
                new Vector2(0f, ViewHeight * 0.5f - HeaderHeight - (moved ? 100f : HeaderHeight)));
            _note = go.gameObject;
            var background = _note.AddComponent<Image>();
            background.sprite = Round;
            background.type = Image.Type.Sliced;
            background.color = Card;

            var edge = Layer("Edge", _note.GetComponent<RectTransform>(), go.sizeDelta, Vector2.zero);
            var noteEdge = edge.gameObject.AddComponent<Image>();
            noteEdge.sprite = RingSprite;
            noteEdge.type = Image.Type.Sliced;
            noteEdge.color = new Color(0.7f, 0.55f, 0.32f, 0.9f);
            noteEdge.raycastTarget = false;

            if (moved)
            {
                MakeText(_note.transform, Loc.T("tpoe_ui_moved_note"), new Vector2(0f, 30f), 15,
                    width - 40f, 70f, gui.AveriaSerif, gui.ValheimBeige, true);
                // Rebuild asks for the old build back; Fresh drops the plan first and then
                // declines the old build.
                Button(_note.transform, Loc.T("tpoe_ui_rebuild"), new Vector2(-140f, -42f), 250f,
                    delegate { GreatTree.SendMoved(true); });
                Button(_note.transform, Loc.T("tpoe_ui_fresh"), new Vector2(140f, -42f), 250f,
                    delegate { GreatTree.SetPlan(null); GreatTree.SendMoved(false); });
            }
            else
            {
                MakeText(_note.transform,
                    Loc.T("tpoe_ui_pick_start") + "\n" + Loc.T("tpoe_ui_pick_how"), new Vector2(0f, 0f), 15,
                    width - 40f, 80f, gui.AveriaSerif, gui.ValheimBeige, true);
            }
        }

        /// <summary>
        /// The selection card: a town, a start, or the sources of the points.
        /// </summary>
        /// <remarks>
        /// Rebuilt each time the selection or the view version changes, never per
        /// frame, because a rebuild tears down and recreates every card child.
        /// </remarks>
        private static void Detail()
        {
            // Recording version and selection first stops Tick from calling this again for the
            // same state.
            _detailVersion = GreatTree.ViewVersion;
            _detailFor = _selected;
            if (_detail != null)
            {
                UnityEngine.Object.Destroy(_detail);
                _detail = null;
            }

            var def = GreatTree.Def;
            if (def == null || _overlay == null)
            {
                return;
            }

            var isStart = def.Starts.ContainsKey(_selected);
            var node = def.Of(_selected);
            // With no sources view and nothing valid selected, no card is shown.
            if (!_sources && node == null && !isStart)
            {
                return;
            }

            var gui = Jotunn.Managers.GUIManager.Instance;
            var width = 360f;
            var height = 470f;
            // The card sits 14 pixels in from the right edge. For example, at 1920 x 1080 its
            // centre is (766, -219), so its bottom at -454 sits 30 pixels above the footer.
            var go = Layer("Detail", _overlay, new Vector2(width, height),
                new Vector2(ViewWidth * 0.5f - width * 0.5f - 14f, -ViewHeight * 0.5f + 235f + FooterHeight + 30f));
            _detail = go.gameObject;
            var background = _detail.AddComponent<Image>();
            background.sprite = Round;
            background.type = Image.Type.Sliced;
            background.color = Card;

            var edge = Layer("Edge", _detail.GetComponent<RectTransform>(), go.sizeDelta, Vector2.zero);
            var detailEdge = edge.gameObject.AddComponent<Image>();
            detailEdge.sprite = RingSprite;
            detailEdge.type = Image.Type.Sliced;
            detailEdge.color = new Color(0.7f, 0.55f, 0.32f, 0.9f);
            detailEdge.raycastTarget = false;

            // The X closes the card by clearing both the selection and the sources view.
            Button(_detail.transform, "X", new Vector2(width * 0.5f - 30f, height * 0.5f - 28f), 40f,
                delegate { _selected = ""; _sources = false; Detail(); });

            var cursorY = height * 0.5f - 36f;

            string name;
            string gloss;
            GreatTree.Spot state;
            if (_sources)
            {
                var tally = GreatTree.Tally;
                MakeText(_detail.transform, Loc.T("t21_src_title"), new Vector2(-14f, cursorY), 20, width - 60f, 28f,
                    gui.AveriaSerifBold, gui.ValheimOrange, true);
                cursorY -= 44f;
                // One line per point source, then the raw total against the ceiling.
                foreach (var rung in new[]
                {
                    Loc.T("t21_src_levels", tally.FromLevels.ToString(CultureInfo.InvariantCulture)),
                    Loc.T("t21_src_bosses", tally.FromBosses.ToString(CultureInfo.InvariantCulture)),
                    Loc.T("t21_src_mpbosses", tally.FromMidgardBosses.ToString(CultureInfo.InvariantCulture)),
                    Loc.T("t21_src_deeds", tally.FromDeeds.ToString(CultureInfo.InvariantCulture)),
                    Loc.T("t21_src_floors", tally.FromFloors.ToString(CultureInfo.InvariantCulture)),
                    Loc.T("t21_src_free", tally.FromFree.ToString(CultureInfo.InvariantCulture)),
                    Loc.T("t21_src_total", tally.Raw.ToString(CultureInfo.InvariantCulture),
                        tally.Ceiling.ToString(CultureInfo.InvariantCulture))
                })
                {
                    MakeText(_detail.transform, rung, new Vector2(0f, cursorY), 15, width - 30f, 40f,
                        gui.AveriaSerif, gui.ValheimBeige, true);
                    cursorY -= 42f;
                }

                // The curve's base and steepness are printed with up to two decimals in invariant
                // format.
                MakeText(_detail.transform,
                    Loc.T("t21_src_curve", def.CurveBase.ToString("0.##", CultureInfo.InvariantCulture),
                        def.CurveSteep.ToString("0.##", CultureInfo.InvariantCulture)),
                    new Vector2(0f, cursorY - 20f), 13, width - 30f, 70f, gui.AveriaSerif, gui.ValheimBeige, true);
                return;
            }

            if (isStart)
            {
                var start = def.Starts[_selected];
                var where = def.RegionDef(start.Region);
                name = GreatTree.Text(where != null ? where.Name : null, start.Region);
                gloss = GreatTree.Text(where != null ? where.Gloss : null, "");
                MakeText(_detail.transform, name, new Vector2(-14f, cursorY), 24, width - 60f, 32f,
                    gui.AveriaSerifBold, gui.ValheimOrange, true);
                cursorY -= 30f;
                MakeText(_detail.transform, gloss, new Vector2(0f, cursorY), 16, width - 30f, 24f, gui.AveriaSerif,
                    gui.ValheimBeige, true).fontStyle = FontStyle.Italic;
                cursorY -= 70f;
                MakeText(_detail.transform, GreatTree.Text(where != null ? where.Blurb : null, ""), new Vector2(0f, cursorY), 15,
                    width - 30f, 100f, gui.AveriaSerif, gui.ValheimBeige, true);
                cursorY -= 90f;
                MakeText(_detail.transform, StartStatus(start.Id), new Vector2(0f, cursorY), 14, width - 30f, 60f,
                    gui.AveriaSerif, new Color(0.9f, 0.84f, 0.7f, 1f), true);

                // Same held test as StartStatus. The button is hidden only for a start that is
                // current and was actually picked.
                var here = start.Id == GreatTree.StartId && (GreatTree.StartPicked || start.Id == def.Root);
                if (!here || !GreatTree.StartPicked)
                {
                    var price = GreatTree.MoveStartPrice();
                    // With nothing held, one press starts here. Otherwise the button shows the
                    // move price or free, and the confirm text once armed for this start.
                    var chooser = GreatTree.Held.Count == 0 ? Loc.T("tpoe_ui_start_here") :
                        _moveArmed == start.Id ? Loc.T("t21_ui_reset_sure") :
                        price > 0 ? Loc.T("tpoe_ui_move_here", price.ToString(CultureInfo.InvariantCulture)) : Loc.T("tpoe_ui_move_here_free");
                    // Region and id are copied into locals, so the button's delegate keeps this
                    // card's start.
                    var startRegion = start.Region;
                    var startTown = start.Id;
                    Button(_detail.transform, chooser, new Vector2(0f, -height * 0.5f + 40f), 300f, delegate
                    {
                        // One press is enough before anything is held. Afterwards the
                        // first press arms the button for this start and the second moves.
                        if (GreatTree.Held.Count == 0 || _moveArmed == startTown)
                        {
                            // The start request is sent with the region, not the start id.
                            _moveArmed = "";
                            GreatTree.SendStart(startRegion);
                        }
                        else
                        {
                            _moveArmed = startTown;
                        }

                        // The card is redrawn, so the caption changes to the confirm text or back
                        // again.
                        Detail();
                    });
                }

                return;
            }

            name = GreatTree.NodeName(node);
            gloss = GreatTree.NodeGloss(node);
            state = GreatTree.StateOf(node);

            MakeText(_detail.transform, name, new Vector2(-14f, cursorY), 22, width - 60f, 30f, gui.AveriaSerifBold,
                gui.ValheimOrange, true);
            cursorY -= 28f;
            if (gloss.Length > 0)
            {
                MakeText(_detail.transform, gloss, new Vector2(0f, cursorY), 15, width - 30f, 22f, gui.AveriaSerif,
                    gui.ValheimBeige, true).fontStyle = FontStyle.Italic;
                cursorY -= 24f;
            }

            var kind = Loc.T(node.Kind == "keystone"
                ? "t21_kind_keystone"
                : node.Kind == "notable"
                    ? "t21_kind_notable"
                    : "t21_kind_small");
            // Keystones get a reddish kind line, and every other kind the plain beige.
            MakeText(_detail.transform, kind + "   " + GreatTree.RegionName(node.Region), new Vector2(0f, cursorY), 14, width - 30f,
                22f, gui.AveriaSerif,
                node.Kind == "keystone" ? new Color(1f, 0.55f, 0.45f, 1f) : gui.ValheimBeige, true);
            cursorY -= 22f;
            var clusterName = GreatTree.ClusterName(node);
            if (clusterName.Length > 0)
            {
                MakeText(_detail.transform, Loc.T("t21_ui_part_of", clusterName), new Vector2(0f, cursorY), 13, width - 30f, 20f,
                    gui.AveriaSerif, gui.ValheimBeige, true);
                cursorY -= 26f;
            }

            foreach (var line in GreatTree.StatLines(node))
            {
                // Each stat line gets the height its wrapped text needs.
                var lineHeight = LineHeight(line.Key, width);
                // Each line is centred in its own estimated height, 10 pixels up, with the cursor
                // moved down by that height plus 2.
                MakeText(_detail.transform, line.Key, new Vector2(0f, cursorY - lineHeight * 0.5f + 10f), 16,
                    width - 30f, lineHeight, gui.AveriaSerif, line.Value ? Drawback : gui.ValheimBeige, true);
                cursorY -= lineHeight + 2f;
            }

            if (GreatTree.InPlan(node.Id))
            {
                MakeText(_detail.transform, Loc.T("t21_ui_planned"), new Vector2(0f, cursorY), 14, width - 30f,
                    20f, gui.AveriaSerif, PlanBlue, true);
                cursorY -= 22f;
            }

            // The status sits at a fixed height above the buttons, whatever the text above takes
            // up.
            MakeText(_detail.transform, Status(node), new Vector2(0f, -height * 0.5f + 140f), 14, width - 30f,
                44f, gui.AveriaSerif, new Color(0.9f, 0.84f, 0.7f, 1f), true);

            // In switching mode only the on/off button is offered; take and refund are left out.
            if (_switching)
            {
                var off = GreatTree.Off.Contains(node.Id);
                Button(_detail.transform, off ? Loc.T("t21_ui_switch_on") : Loc.T("t21_ui_switch_off"),
                    new Vector2(0f, -height * 0.5f + 40f), 300f, delegate { GreatTree.SwitchNode(node.Id); });
                return;
            }
            else if (state == GreatTree.Spot.Open)
            {
                // The take button sits 92 pixels above the card's bottom, above the refund slot.
                Button(_detail.transform, Loc.T("t21_ui_take", node.Cost.ToString(CultureInfo.InvariantCulture)),
                    new Vector2(0f, -height * 0.5f + 92f), 300f,
                    delegate { GreatTree.SendTake(node.Id); });
            }
            else
            {
                int cost;
                // The same guard as a click on the town.
                if (state == GreatTree.Spot.Locked && GreatTree.Over == 0 &&
                    GreatTree.PathFromHeld(node.Id, out cost).Count > 0 && cost > 0 && cost <= GreatTree.Available)
                {
                    // The path button takes the same slot as take, and only appears when Click
                    // would also take the path.
                    Button(_detail.transform, Loc.T("tpoe_ui_take_path", cost.ToString(CultureInfo.InvariantCulture)),
                        new Vector2(0f, -height * 0.5f + 92f), 300f,
                        delegate { GreatTree.SendPath(node.Id); });
                }
            }

            if (GreatTree.CanTakeBack(node))
            {
                var refund = GreatTree.BackPrice(node);
                // The refund button takes the bottom slot, 40 pixels above the card's lower edge.
                Button(_detail.transform,
                    refund > 0 ? Loc.T("t21_ui_back", refund.ToString(CultureInfo.InvariantCulture)) : Loc.T("t21_ui_back_free"),
                    new Vector2(0f, -height * 0.5f + 40f), 300f, delegate { GreatTree.SendBack(node.Id); });
            }
        }

        private static GameObject Button(Transform parent, string value, Vector2 position, float width,
            Action action)
        {
            // Every button is 36 pixels high on the rounded sprite, with a rounded border on top.
            var go = new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(Button));
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(width, 36f);
            rect.anchoredPosition = position;
            var image = go.GetComponent<Image>();
            image.sprite = Round;
            image.type = Image.Type.Sliced;
            image.color = Color.white;
            var button = go.GetComponent<Button>();
            button.targetGraphic = image;
            // The colour block is copied, changed and written back, because Button.colors is a
            // struct.
            var colors = button.colors;
            colors.normalColor = new Color(0.07f, 0.09f, 0.15f, 0.96f);
            colors.highlightedColor = new Color(0.16f, 0.2f, 0.31f, 1f);
            colors.pressedColor = new Color(0.24f, 0.28f, 0.42f, 1f);
            colors.selectedColor = colors.normalColor;
            colors.disabledColor = new Color(0.05f, 0.06f, 0.1f, 0.6f);
            colors.fadeDuration = 0.06f;
            button.colors = colors;

            var edge = Layer("Edge", rect, rect.sizeDelta, Vector2.zero);
            var border = edge.gameObject.AddComponent<Image>();
            border.sprite = RingSprite;
            border.type = Image.Type.Sliced;
            border.color = new Color(0.55f, 0.6f, 0.78f, 0.55f);
            border.raycastTarget = false;

            var caption = MakeText(rect, value, Vector2.zero, 15, width - 8f, 32f,
                Jotunn.Managers.GUIManager.Instance.AveriaSerifBold, new Color(0.92f, 0.9f, 0.82f, 1f), false);
            FitText(caption, 15, 9);

            // The action is wrapped in a delegate and added as a listener to onClick.
            button.onClick.AddListener(delegate { action(); });
            return go;
        }

        /// <summary>
        /// Updated by ReadSize; the 1920 x 1080 values only hold until the first Open.
        /// </summary>
        private static float ViewWidth = 1920f;
        private static float ViewHeight = 1080f;

        private static readonly Color Pale = new Color(0.50f, 0.54f, 0.68f, 1f);
        private static readonly Color Gold = new Color(0.96f, 0.76f, 0.32f, 1f);
        private static readonly Color Bronze = new Color(0.80f, 0.62f, 0.38f, 1f);
        private static readonly Color Iron = new Color(0.40f, 0.37f, 0.33f, 1f);
        private static readonly Color DeadRed = new Color(0.60f, 0.20f, 0.17f, 1f);
        private static readonly Color PlanBlue = new Color(0.45f, 0.70f, 1f, 1f);
        private static readonly Color Found = new Color(0.55f, 0.95f, 0.88f, 1f);
        private static readonly Color Fill = new Color(0.10f, 0.09f, 0.08f, 1f);
        private static readonly Color Backdrop = new Color(0.055f, 0.05f, 0.045f, 0.97f);
        private static readonly Color Card = new Color(0.07f, 0.06f, 0.05f, 0.95f);
        private static readonly Color Drawback = new Color(1f, 0.50f, 0.42f, 1f);

        /// <summary>
        /// Holds the disc texture that DiscTexture checks by name before reusing it.
        /// </summary>
        private static Texture _roundTexture;
        private static Sprite _round;
        private static Sprite _ringSprite;

        /// <summary>
        /// Both sprites come from ArmourPaintPanel.MakeRounded with the same size and corner value;
        /// the ring version passes 6 where the filled one passes 0.
        /// </summary>
        private static Sprite Round
        {
            get { return _round ?? (_round = ArmourPaintPanel.MakeRounded(64, 31f, 0f)); }
        }

        private static Sprite RingSprite
        {
            get { return _ringSprite ?? (_ringSprite = ArmourPaintPanel.MakeRounded(64, 31f, 6f)); }
        }

        /// <summary>
        /// -1 never matches a real ViewVersion, so the first Tick check after startup differs.
        /// </summary>
        private static int _shown = -1;

        /// <summary>
        /// The current zoom and its target, in view pixels per chart unit. They outlive Close, so
        /// the next Open starts from them.
        /// </summary>
        private static float _zoom = 0.3f;
        private static float _zoomGoal = 0.3f;
        /// <summary>
        /// Replaced in Build for each view and tree size.
        /// </summary>
        private static float _minZoom = 0.18f;
        /// <summary>
        /// Id under the cursor or cross, or empty. Clicks and right clicks act on it.
        /// </summary>
        private static string _hover = "";
        /// <summary>
        /// Id shown on the card, or empty. Enter and Delete act on it.
        /// </summary>
        private static string _selected = "";
        /// <summary>
        /// The current pan and its flight target, in view pixels.
        /// </summary>
        private static Vector2 _pan;
        private static Vector2 _panGoal;
        private static bool _flying;
        /// <summary>
        /// Drag state: whether the button is down on the chart, whether it has moved past 6 pixels,
        /// and the pointer and pan at the press.
        /// </summary>
        private static bool _dragging;
        private static bool _dragMoved;
        private static Vector2 _dragFrom;
        private static Vector2 _panFrom;

        // What was last applied, so unchanged frames skip the work.
        private static Vector2 _placedPan = new Vector2(float.NaN, float.NaN);
        private static float _placedZoom = -1f;
        /// <summary>
        /// The pointer and camera from the last hover pick. NaN makes the first comparison fail, so
        /// the first frame always picks.
        /// </summary>
        private static Vector2 _hoverMouse = new Vector2(float.NaN, float.NaN);
        private static Vector2 _hoverPan = new Vector2(float.NaN, float.NaN);
        private static float _hoverZoom = -1f;
        /// <summary>
        /// Every caption with its chart point and zoom window, placed by Place.
        /// </summary>
        private static readonly List<Label> Labels = new List<Label>();
        /// <summary>
        /// Map position and hover radius by id, for nodes and starts alike.
        /// </summary>
        private static readonly Dictionary<string, Vector2> Spots = new Dictionary<string, Vector2>(StringComparer.Ordinal);
        private static readonly Dictionary<string, float> Radius = new Dictionary<string, float>(StringComparer.Ordinal);
        private static readonly Dictionary<string, Color> RegionColour = new Dictionary<string, Color>(StringComparer.Ordinal);
        /// <summary>
        /// Cluster emblems under a "#" key and node badges under the node id.
        /// </summary>
        private static readonly Dictionary<string, Image> Icons = new Dictionary<string, Image>(StringComparer.Ordinal);
        /// <summary>
        /// Each road's two end ids, paired by index with EdgeShapes.
        /// </summary>
        private static readonly List<KeyValuePair<string, string>> EdgeEnds =
            new List<KeyValuePair<string, string>>();
        private static readonly List<Vector2[]> EdgeShapes = new List<Vector2[]>();
        /// <summary>
        /// Guide circles and spokes, drawn faintly under the roads.
        /// </summary>
        private static readonly List<Vector2[]> DecorShapes = new List<Vector2[]>();
        /// <summary>
        /// Ids of the nodes matching the current query, in definition order.
        /// </summary>
        private static readonly List<string> Hits = new List<string>();
        /// <summary>
        /// Ids on the path to the hovered locked town.
        /// </summary>
        private static readonly HashSet<string> PreviewPath = new HashSet<string>(StringComparer.Ordinal);
        private static string _previewFor = "";
        /// <summary>
        /// Cost of that path, or -1 when there is none.
        /// </summary>
        private static int _previewCost = -1;
        private static string _tipFor = "";
        /// <summary>
        /// Versions and ids each card was built for; -1 and null force a rebuild.
        /// </summary>
        private static int _tipVersion = -1;
        private static int _detailVersion = -1;
        private static string _detailFor = "";
        /// <summary>
        /// Id of the start whose move button has had its first press, or empty.
        /// </summary>
        private static string _moveArmed = "";
        /// <summary>
        /// Sources view and switching mode toggles, both cleared on Open.
        /// </summary>
        private static bool _sources;
        private static bool _switching;
        /// <summary>
        /// Index of the last hit jumped to; -1 means none yet.
        /// </summary>
        private static int _hitAt = -1;
        private static string _query = "";
        /// <summary>
        /// Camera used for the last caption layout.
        /// </summary>
        private static float _shownZoom = -1f;
        private static Vector2 _shownPan = new Vector2(float.NaN, float.NaN);
        /// <summary>
        /// Unscaled time at which the reset confirm runs out, or 0 when not armed.
        /// </summary>
        private static float _resetArmed;

        private static readonly List<RectTransform> HeaderParts = new List<RectTransform>();
        private static readonly List<RectTransform> FooterParts = new List<RectTransform>();
        /// <summary>
        /// Reused sets, so Colour does not allocate fresh ones on every recolour.
        /// </summary>
        private static readonly HashSet<string> HaveSet = new HashSet<string>(StringComparer.Ordinal);
        private static readonly HashSet<string> PlanSet = new HashSet<string>(StringComparer.Ordinal);
        private static readonly HashSet<string> HitSet = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// A UI graphic that draws polylines as strips of quads. Colour and PreviewLines fill its
        /// parallel lists, then mark it dirty.
        /// </summary>
        private sealed class Lines : MaskableGraphic
        {
            internal readonly List<Vector2[]> Paths = new List<Vector2[]>();
            internal readonly List<Color32> Colours = new List<Color32>();
            internal readonly List<float> Widths = new List<float>();

            /// <summary>Width multiplier for the current mark size.</summary>
            internal float Scale = 1f;

            internal void Clear()
            {
                Paths.Clear();
                Colours.Clear();
                Widths.Clear();
            }

            internal void Add(Vector2[] path, Color colour, float width)
            {
                Paths.Add(path);
                Colours.Add(colour);
                Widths.Add(width);
            }

            /// <summary>
            /// Every segment becomes its own quad; no joint geometry is made.
            /// </summary>
            protected override void OnPopulateMesh(VertexHelper vh)
            {
                vh.Clear();
                var vertex = UIVertex.simpleVert;
                for (var p = 0; p < Paths.Count; p++)
                {
                    var path = Paths[p];
                    var half = Widths[p] * Scale * 0.5f;
                    vertex.color = Colours[p];
                    for (var i = 0; i + 1 < path.Length; i++)
                    {
                        // Stops once past 64000 vertices, so the mesh stays within what a 16-bit
                        // index buffer can address.
                        if (vh.currentVertCount > 64000)
                        {
                            return;
                        }

                        var a = path[i];
                        var b = path[i + 1];
                        var along = b - a;
                        var length = along.magnitude;
                        // Segments of zero length have no direction and are skipped.
                        if (length < 0.001f)
                        {
                            continue;
                        }

                        // Each quad is extended by a quarter of the width at both ends, so
                        // neighbouring segments overlap at the joints. For example, width 2 at
                        // scale 1.25 gives half 1.25 and an extension of 0.625.
                        var forward = along / length * half * 0.5f;
                        var side = new Vector2(-along.y, along.x) / length * half;
                        a -= forward;
                        b += forward;
                        var start = vh.currentVertCount;
                        vertex.position = a - side;
                        vh.AddVert(vertex);
                        vertex.position = a + side;
                        vh.AddVert(vertex);
                        vertex.position = b + side;
                        vh.AddVert(vertex);
                        vertex.position = b - side;
                        vh.AddVert(vertex);
                        // Two triangles over the four corners in order.
                        vh.AddTriangle(start, start + 1, start + 2);
                        vh.AddTriangle(start + 2, start + 3, start);
                    }
                }
            }
        }

        /// <summary>
        /// A UI graphic that draws textured squares, one per dot, all sharing one texture.
        /// </summary>
        private sealed class Dots : MaskableGraphic
        {
            internal readonly List<Vector2> At = new List<Vector2>();
            internal readonly List<float> Size = new List<float>();
            internal readonly List<Color32> Colours = new List<Color32>();

            /// <summary>Soft blur or hard disc; the picture's own alpha gives it shape.</summary>
            internal Texture Picture;

            public override Texture mainTexture
            {
                // With no picture, the white texture makes plain coloured squares.
                get { return Picture != null ? Picture : Texture2D.whiteTexture; }
            }

            internal void Clear()
            {
                At.Clear();
                Size.Clear();
                Colours.Clear();
            }

            internal void Add(Vector2 at, float size, Color colour)
            {
                At.Add(at);
                Size.Add(size);
                Colours.Add(colour);
            }

            /// <summary>
            /// Vertex colours come from the lists, so each dot gets its own tint and alpha.
            /// </summary>
            protected override void OnPopulateMesh(VertexHelper vh)
            {
                vh.Clear();
                var vertex = UIVertex.simpleVert;
                for (var i = 0; i < At.Count; i++)
                {
                    var size = Size[i];
                    var at = At[i];
                    vertex.color = Colours[i];
                    var start = vh.currentVertCount;
                    // The size is a half extent, so a dot of size 10 covers 20 x 20 chart units;
                    // the UVs span the whole texture.
                    vertex.position = new Vector3(at.x - size, at.y - size);
                    vertex.uv0 = new Vector2(0f, 0f);
                    vh.AddVert(vertex);
                    vertex.position = new Vector3(at.x - size, at.y + size);
                    vertex.uv0 = new Vector2(0f, 1f);
                    vh.AddVert(vertex);
                    vertex.position = new Vector3(at.x + size, at.y + size);
                    vertex.uv0 = new Vector2(1f, 1f);
                    vh.AddVert(vertex);
                    vertex.position = new Vector3(at.x + size, at.y - size);
                    vertex.uv0 = new Vector2(1f, 0f);
                    vh.AddVert(vertex);
                    vh.AddTriangle(start, start + 1, start + 2);
                    vh.AddTriangle(start + 2, start + 3, start);
                }
            }
        }

        /// <summary>
        /// A UI graphic that draws a textured circle as a triangle fan.
        /// </summary>
        private sealed class Disc : MaskableGraphic
        {
            internal float Radius = 70f;
            internal Texture Picture;

            public override Texture mainTexture
            {
                get { return Picture != null ? Picture : Texture2D.whiteTexture; }
            }

            protected override void OnPopulateMesh(VertexHelper vh)
            {
                vh.Clear();
                var vertex = UIVertex.simpleVert;
                // The Graphic's own colour tints every vertex; Medallion sets it.
                vertex.color = color;
                vertex.position = Vector3.zero;
                vertex.uv0 = new Vector2(0.5f, 0.5f);
                vh.AddVert(vertex);
                // 56 segments. The loop makes 57 rim vertices, the last the same as the first, so
                // the fan closes.
                var steps = 56;
                for (var i = 0; i <= steps; i++)
                {
                    var angle = i / (float)steps * Mathf.PI * 2f;
                    var x = Mathf.Cos(angle);
                    var y = Mathf.Sin(angle);
                    vertex.position = new Vector3(x * Radius, y * Radius);
                    // The UVs map the unit circle onto the texture, so a square picture is cropped
                    // to its inscribed circle.
                    vertex.uv0 = new Vector2(0.5f + x * 0.5f, 0.5f + y * 0.5f);
                    vh.AddVert(vertex);
                }

                for (var i = 1; i <= steps; i++)
                {
                    // Triangles (0, i, i + 1) for i = 1 to 56. The last one uses the closing rim
                    // vertex 57.
                    vh.AddTriangle(0, i, i + 1);
                }
            }
        }

        /// <summary>
        /// A caption that Place shows while the zoom is in [From, To), at its chart point plus Drop
        /// pixels.
        /// </summary>
        private sealed class Label
        {
            internal Text Text;
            internal Vector2 At;
            internal float From;
            /// <summary>
            /// 99 is above MaxZoom, so a label with the default stays visible at any zoom past
            /// From.
            /// </summary>
            internal float To = 99f;

            /// <summary>How far below the chart point the caption sits.</summary>
            internal float Drop;
        }
    }
}
