// This program plays the Unity player's part: the interactive element prefabs that the MIManager's
// MIDefineObject maps by type (hotspots, their panels and buttons, the menu tiles, watermarks) are built
// here in code, with the inspector fields the element classes dereference. Missing art is a blank texture.
using System.Collections.Generic;
using GalvaRio.CustomInput;
using GalvaRio.CustomInput.Wrapper;
using GalvaRio.Network;
using GalvaRio.ProceduralMesh;
using GalvaRio.UI;
using GalvaRio.UI.Effect;
using PanoramaVideoDemo;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.MediaInteractive.Hotspot.Quiz;
using PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu;
using PanoramaVideoDemo.MediaInteractive.Hotspot.ThreeDim;
using PanoramaVideoDemo.MediaInteractive.PagingSystem;
using PanoramaVideoDemo.MediaInteractive.SimpleMarker;
using PanoramaVideoDemo.UserSetting;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Builds the element lists in code. The close button, label and audio point are built once per
    /// BuildHotspotDefine call and kept in these fields, so every hotspot of that call points at
    /// the same objects. A later call replaces them.
    /// </summary>
    public static class Hotspots
    {
        private static InteractiveMeshButton closeButton;
        private static LabelTextMesh label;
        private static AudioPointController audioPoint;

        /// <summary>
        /// The element prefabs by miType, as the "MIList" asset of the MIManager prefab holds them.
        /// </summary>
        public static MIDefineObject BuildHotspotDefine()
        {
            // The shared pieces are built in the same BuildAsset scope as the hotspots that point
            // at them.
            using (EngineLoop.BuildAsset())
            {
                closeButton = Prefabs.MeshButton();
                closeButton.name = "CloseButton";
                // LabelTextMesh goes onto the object Prefabs.Label made, and its labelText field
                // points at that object's TextMeshPro.
                label = Prefabs.Label(null, "LabelTextMesh", Vector3.zero).gameObject.AddComponent<LabelTextMesh>();
                Build.Set(label, "labelText", label.GetComponent<TextMeshPro>());
                audioPoint = Build.Go("AudioPoint", null, typeof(AudioSource), typeof(AudioPointController)).GetComponent<AudioPointController>();
                // Off so the audio source stays silent when the prefab is copied.
                audioPoint.GetComponent<AudioSource>().playOnAwake = false;
                Build.Set(audioPoint, "spotAudioSource", audioPoint.GetComponent<AudioSource>());

                // Key and element pairs, the keys being the miType strings.
                // BuildCanvasHotspotDefine finds entries by these same keys with IndexOf; a key
                // renamed here gives -1 there, and indexing with it throws. The settings element
                // is a canvas hotspot in both lists.
                return Prefabs.Define("MIList",
                    "mediaLink", MeshHotspot<Hotspot_SceneLinkMarkMesh>(false),
                    "textBox", TextBox(),
                    "imageBox", ImageBox(),
                    "videoBox", VideoBox(),
                    "audio", AudioMark(),
                    "externalLink", WebLink(),
                    "quiz", Quiz(),
                    "settings", SettingBox(),
                    ThreeDimConstant.KEY_HSType_ThreeDBox, ThreeDObject(),
                    "menu", MenuBox(),
                    SimpleMarkerType.watermarkSprite.ToString(), WatermarkSprite(),
                    SimpleMarkerType.watermarkText.ToString(), WatermarkText());
            }
        }

        #region Mesh hotspots
        /// <summary>
        /// Root with the hotspot, a marker area and a content area, and the marker/content switch
        /// unless the hotspot has no content (an audio mark keeps its pulsing icon while it plays).
        /// </summary>
        private static T MeshHotspot<T>(bool withContent = true) where T : HotspotElementMeshBase
        {
            // The root carries only the hotspot component and is named after its type.
            GameObject root = Build.Go(typeof(T).Name, null, typeof(T));
            T hotspot = root.GetComponent<T>();
            // Build.Set takes field names as strings, so a misspelt or renamed field is not caught
            // when compiling.
            Build.Set(hotspot,
                "parentContainer", root.transform,
                "triggerIconPrefab", Prefabs.meshButton,
                "triggerLabelPrefab", label,
                "markerArea", Build.Go("MarkerArea", root.transform).transform);
            // Without content, contentSwitcher and contentArea stay unset. Hotspot_MenuBoxMesh,
            // for one, falls back to parentContainer when contentArea is null, but needs
            // contentSwitcher for its close button.
            if (withContent)
            {
                // The switcher sits on the root itself; the content area is a child beside the
                // marker area.
                Build.Set(hotspot, "contentSwitcher", Build.Add<HotspotMeshOnOffAnimation>(root), "contentArea", Build.Go("ContentArea", root.transform).transform);
            }
            return hotspot;
        }

        private static Hotspot_TextBoxMesh TextBox()
        {
            TextBoxMeshPanel panel = Build.Go("TextBoxMeshPanel", null, typeof(TextBoxMeshPanel)).GetComponent<TextBoxMeshPanel>();
            // 1.6 by 0.9 is 16:9, the same size as the image and video screens. The fields read
            // the RoundCornerQuad and the renderer controller from this one quad object.
            RendererController background = Prefabs.Quad(panel.transform, "Background", new Vector2(1.6f, 0.9f));
            // The texts sit at z -0.01, just in front of the quad, so they are not in its plane.
            Build.Set(panel,
                "bottomPanel", background.GetComponent<RoundCornerQuad>(),
                "backgroundRenderer", background,
                "titleText", Prefabs.Label(panel.transform, "Title", new Vector3(0f, 0f, -0.01f)),
                "contentText", Prefabs.Label(panel.transform, "Content", new Vector3(0f, 0f, -0.01f)));

            Hotspot_TextBoxMesh hotspot = MeshHotspot<Hotspot_TextBoxMesh>();
            // The panel was built without a parent; the close button and audio point are the
            // shared ones.
            Build.Set(hotspot, "textBoxPrefab", panel, "closeButtonPrefab", closeButton, "audioPointPrefab", audioPoint);
            return hotspot;
        }

        private static Hotspot_ImageBoxMesh ImageBox()
        {
            ImageBoxMeshSimple box = Build.Go("ImageBoxMeshSimple", null, typeof(ImageBoxMeshSimple)).GetComponent<ImageBoxMeshSimple>();
            RendererController image = Prefabs.Quad(box.transform, "Image", new Vector2(1.6f, 0.9f));
            // The streamer draws into the same MeshRenderer the box reads, starting white.
            StreamerMeshImage streamer = Build.Add<StreamerMeshImage>(image.gameObject);
            Build.Set(streamer, "targetRenderer", image.GetComponent<MeshRenderer>(), "defaultColor", Color.white);
            Build.Set(box, "bottomPanel", image.GetComponent<RoundCornerQuad>(), "meshRenderer", image.GetComponent<MeshRenderer>(), "imageStreamer", streamer);

            Hotspot_ImageBoxMesh hotspot = MeshHotspot<Hotspot_ImageBoxMesh>();
            Build.Set(hotspot, "imageBoxPrefab", box, "closeButtonPrefab", closeButton, "audioPointPrefab", audioPoint);
            return hotspot;
        }

        private static Hotspot_VideoBoxMesh VideoBox()
        {
            // Auto open and auto start are off, and the AudioSource does not play on awake, so a
            // copied panel stays silent until told to play.
            VideoBoxMeshPanel panel = Build.Go("VideoBoxMeshPanel", null, typeof(MediaPlayer), typeof(AudioSource), typeof(VideoBoxMeshPanel)).GetComponent<VideoBoxMeshPanel>();
            MediaPlayer player = panel.GetComponent<MediaPlayer>();
            player.m_AutoOpen = false;
            player.m_AutoStart = false;
            panel.GetComponent<AudioSource>().playOnAwake = false;
            RendererController screen = Prefabs.Quad(panel.transform, "Screen", new Vector2(1.6f, 0.9f));
            Build.Set(panel,
                "bottomPanel", screen.GetComponent<RoundCornerQuad>(),
                "player", player,
                "audioSource", panel.GetComponent<AudioSource>(),
                "meshRenderer", screen.GetComponent<MeshRenderer>());

            // The control slide panel matches the screen's 1.6 width.
            ControlSlideBehaviour slider = Build.Go("ControlSlidePanel", null, typeof(ControlSlideBehaviour)).GetComponent<ControlSlideBehaviour>();
            RendererController sliderPanel = Prefabs.Quad(slider.transform, "Panel", new Vector2(1.6f, 0.64f));
            Build.Set(slider, "panelQuad", sliderPanel.GetComponent<RoundCornerQuad>(), "panelRenderController", sliderPanel);

            // A separate button from the close button, so the two can differ.
            InteractiveMeshButton controlButton = Prefabs.MeshButton();
            controlButton.name = "VideoControlButton";
            Hotspot_VideoBoxMesh hotspot = MeshHotspot<Hotspot_VideoBoxMesh>();
            Build.Set(hotspot,
                "videoBoxMeshPrefab", panel,
                "controlSlidePanelPrefab", slider,
                "controlSlideButtonPrefab", controlButton,
                "closeButtonPrefab", closeButton);
            return hotspot;
        }

        private static Hotspot_AudioMarkMesh AudioMark()
        {
            // No content: an audio mark only needs its audio point.
            Hotspot_AudioMarkMesh hotspot = MeshHotspot<Hotspot_AudioMarkMesh>(false);
            Build.Set(hotspot, "audioPointPrefab", audioPoint);
            return hotspot;
        }

        private static Hotspot_WebLinkPanel WebLink()
        {
            InteractiveMeshButton button = Prefabs.MeshButton();
            button.name = "WebLinkButton";
            Hotspot_WebLinkPanel hotspot = MeshHotspot<Hotspot_WebLinkPanel>();
            // The grid is added to the hotspot root and only given a cell size. Its z of 0 keeps
            // the cells flat.
            Grid grid = Build.Add<Grid>(hotspot.gameObject);
            grid.cellSize = new Vector3(1.4f, 1.2f, 0f);
            Build.Set(hotspot, "webLinkTexture", Build.Blank("webLinkTexture"), "buttonPrefab", button, "layoutHelpGrid", grid);
            return hotspot;
        }

        private static Hotspot_QuizBoxMesh Quiz()
        {
            QuizBoxMeshView view = Build.Go("QuizBoxMeshView", null, typeof(QuizBoxMeshView)).GetComponent<QuizBoxMeshView>();
            // 4 by 2.25 is 16:9.
            RendererController question = Prefabs.Quad(view.transform, "Question", new Vector2(4f, 2.25f));
            List<QuizBoxAnswerMesh> answers = new List<QuizBoxAnswerMesh>();
            // Four answers, listed in order from answer 1 to 4.
            for (int i = 0; i < 4; i++)
            {
                // Each answer is a ray button whose collider, reaction, background quad and text
                // are all handed on to the answer's fields. All four start at the origin.
                RayInputReaction reaction = Prefabs.RayButton(view.transform, "Answer" + (i + 1), Vector3.zero, new Vector2(3f, 1.7f), out RendererController background, out TextMeshPro text);
                QuizBoxAnswerMesh answer = Build.Add<QuizBoxAnswerMesh>(reaction.gameObject);
                Build.Set(answer,
                    "answerBackgroundMesh", background.GetComponent<RoundCornerQuad>(),
                    "answerInputCollider", reaction.GetComponent<BoxCollider>(),
                    "answerInputReaction", reaction,
                    "answerText", text,
                    "answerBackground", background);
                answers.Add(answer);
            }
            // The microphone indicator is an empty object.
            Build.Set(view,
                "questionText", Prefabs.Label(question.transform, "Text", new Vector3(0f, 0f, -0.01f)),
                "questionBackgroundRenderer", question,
                "questionBackgroundPanel", question.GetComponent<RoundCornerQuad>(),
                "microphoneIndicator", Build.Go("MicrophoneIndicator", view.transform),
                "answerScripts", answers);

            Hotspot_QuizBoxMesh hotspot = MeshHotspot<Hotspot_QuizBoxMesh>();
            Build.Set(hotspot, "quizBoxPrefab", view, "closeButtonPrefab", closeButton, "audioPointPrefab", audioPoint);
            return hotspot;
        }

        private static Hotspot_ThreeDObject ThreeDObject()
        {
            Hotspot_ThreeDObject hotspot = MeshHotspot<Hotspot_ThreeDObject>();
            // The mesh view prefab has no parent and only the MeshView component.
            Build.Set(hotspot, "meshViewPrefab", Build.Go("MeshView", null, typeof(MeshView)).GetComponent<MeshView>(), "closeButtonPrefab", closeButton);
            return hotspot;
        }
        #endregion

        #region Menu
        private static Hotspot_MenuBoxMesh MenuBox()
        {
            Hotspot_MenuBoxMesh hotspot = MeshHotspot<Hotspot_MenuBoxMesh>();
            // Build.Get reads back the content area MeshHotspot made, so the menu view is built
            // inside the hotspot under that area, as Hotspot_MenuBoxMesh expects.
            Transform contentArea = (Transform)Build.Get(hotspot, "contentArea");
            MenuBoxMeshView view = Build.Child<MenuBoxMeshView>(contentArea, "MenuBoxMeshView");
            StandardPagingManager paging = Build.Child<StandardPagingManager>(view.transform, "Paging");
            // The paging manager gets a slider and three page slots: PageCenter, plus left and
            // right slots placed 12 units to either side below.
            Build.Set(paging,
                "slider", PagingSlider(view.transform),
                "parent", Build.Go("PageCenter", paging.transform).transform,
                "sourceLeft", Build.Go("PageLeft", paging.transform).transform,
                "sourceRight", Build.Go("PageRight", paging.transform).transform,
                "pagePosDeadZone", 0.05f);
            ((Transform)Build.Get(paging, "sourceLeft")).localPosition = new Vector3(-12f, 0f, 0f);
            ((Transform)Build.Get(paging, "sourceRight")).localPosition = new Vector3(12f, 0f, 0f);

            // The page prefab has no parent. It is its own pageHolder and carries the
            // CurvedViewDriver it uses.
            MenuMeshPage page = Build.Go("MenuMeshPage", null, typeof(CurvedViewDriver), typeof(MenuMeshPage)).GetComponent<MenuMeshPage>();
            Build.Set(page, "pageHolder", page.transform, "curveDriver", page.GetComponent<CurvedViewDriver>());
            Build.Set(view, "menuItemPrefab", MenuItem(), "menuItemPagePrefab", page, "pagingManager", paging);
            // menuBoxView is the field Hotspot_MenuBoxMesh loads and unloads.
            Build.Set(hotspot, "menuBoxView", view, "closeButtonPrefab", closeButton);
            return hotspot;
        }

        private static StandardPagingSlider PagingSlider(Transform parent)
        {
            // Sits 1.9 units below the view's center.
            StandardPagingSlider slider = Build.Child<StandardPagingSlider>(parent, "PagingSlider", new Vector3(0f, -1.9f, 0f));
            RendererController background = Prefabs.Quad(slider.transform, "Background", new Vector2(2f, 0.64f));
            InteractiveMeshButton next = Prefabs.MeshButton();
            next.name = "NextPage";
            // SetParent with worldPositionStays false keeps the local position, so the button
            // lands where its local position says within the slider.
            next.transform.SetParent(slider.transform, false);
            InteractiveMeshButton previous = Prefabs.MeshButton();
            previous.name = "PreviousPage";
            previous.transform.SetParent(slider.transform, false);
            // Built without a parent as the pattern for the page dots, 0.12 units square, and is
            // not one of them.
            GameObject dot = Prefabs.Quad(null, "PageIndicator", new Vector2(0.12f, 0.12f)).gameObject;
            Build.Set(slider,
                "nextButton", next,
                "previousButton", previous,
                "indicatorPointParent", Build.Go("Indicators", slider.transform).transform,
                "indicatorPointPrefab", dot,
                "indicatorBackground", background.GetComponent<RoundCornerQuad>());
            return slider;
        }

        /// <summary>
        /// A scene tile: cover, title, subtitle, the status groups and the two action buttons.
        /// </summary>
        private static MenuItemMeshView MenuItem()
        {
            // The fade controller sits on the tile root beside the view.
            GameObject root = Build.Go("MenuItemMeshView", null, typeof(MenuItemMeshFadeController), typeof(MenuItemMeshView));
            RendererController cover = Prefabs.Quad(root.transform, "Cover", new Vector2(3.2f, 1.8f));
            StreamerMeshImage streamer = Build.Add<StreamerMeshImage>(cover.gameObject);
            Build.Set(streamer, "targetRenderer", cover.GetComponent<MeshRenderer>(), "defaultColor", Color.white);
            TextMeshPro title = Prefabs.Label(root.transform, "Title", new Vector3(0f, -1.1f, -0.01f));
            TextMeshPro description = Prefabs.Label(root.transform, "Description", new Vector3(0f, -1.4f, -0.01f));

            GameObject loading = Build.Go("LoadingGroup", root.transform);
            GameObject downloading = Build.Go("DownloadingGroup", root.transform);
            // The bottom bar is 2.4 by 0.08. The top bar starts at zero width and sits 0.01 in
            // front of it.
            RendererController barBottom = Prefabs.Quad(downloading.transform, "ProgressBottom", new Vector2(2.4f, 0.08f), -0.01f);
            RendererController barTop = Prefabs.Quad(downloading.transform, "ProgressTop", new Vector2(0f, 0.08f), -0.02f);
            TextMeshPro percent = Prefabs.Label(downloading.transform, "Percent", new Vector3(0f, 0.2f, -0.01f));
            // The cancel button's background and text are also handed to the fade controller
            // below.
            RayInputReaction cancel = Prefabs.RayButton(downloading.transform, "CancelDownload", new Vector3(0f, -0.4f, -0.01f), new Vector2(1f, 0.3f), out RendererController cancelBackground, out TextMeshPro cancelText);
            GameObject delete = Build.Go("DeleteGroup", root.transform);
            InteractiveMeshButton deleteButton = Prefabs.MeshButton();
            deleteButton.name = "Delete";
            deleteButton.transform.SetParent(delete.transform, false);
            // Toward the cover's top right: 1.4 right, 0.7 up and 0.02 in front.
            deleteButton.transform.localPosition = new Vector3(1.4f, 0.7f, -0.02f);
            GameObject size = Build.Go("SizeGroup", root.transform);
            TextMeshPro sizeText = Prefabs.Label(size.transform, "Size", new Vector3(1.2f, -1.1f, -0.01f));

            // Both action buttons start at the origin. CenterPos, LeftPos and RightPos carry the
            // slot positions, set below to y -0.6 with x at 0, -0.7 and 0.7.
            RayInputReaction left = Prefabs.RayButton(root.transform, "ActionLeft", Vector3.zero, new Vector2(1.2f, 0.4f), out RendererController leftBackground, out TextMeshPro leftText);
            RayInputReaction right = Prefabs.RayButton(root.transform, "ActionRight", Vector3.zero, new Vector2(1.2f, 0.4f), out RendererController rightBackground, out TextMeshPro rightText);

            MenuItemMeshView item = root.GetComponent<MenuItemMeshView>();
            // Field names are taken as spelled in MenuItemMeshView.
            Build.Set(item,
                "titleText", title,
                "descriptionText", description,
                "imageStreamer", streamer,
                "imageRenderController", cover,
                "imageRenderer", cover.GetComponent<MeshRenderer>(),
                "loadingGroup", loading,
                "downloadingGroup", downloading,
                "deleteGroup", delete,
                "sizeGroup", size,
                "centerPosGO", Build.Go("CenterPos", root.transform),
                "leftPosGO", Build.Go("LeftPos", root.transform),
                "rightPosGO", Build.Go("RightPos", root.transform),
                "actionGroupLeft", left.gameObject,
                "actionButtonLeft", left,
                "actionTextLeft", leftText,
                "actionGroupRight", right.gameObject,
                "actionButtonRight", right,
                "actionTextRight", rightText,
                "sizeText", sizeText,
                "progressBarBottom", barBottom.GetComponent<RoundCornerQuad>(),
                "progressBarTop", barTop.GetComponent<RoundCornerQuad>(),
                "percentText", percent,
                "cancelDownloadButton", cancel,
                "cancelText", cancelText,
                "deleteButton", deleteButton);
            ((GameObject)Build.Get(item, "centerPosGO")).transform.localPosition = new Vector3(0f, -0.6f, -0.02f);
            ((GameObject)Build.Get(item, "leftPosGO")).transform.localPosition = new Vector3(-0.7f, -0.6f, -0.02f);
            ((GameObject)Build.Get(item, "rightPosGO")).transform.localPosition = new Vector3(0.7f, -0.6f, -0.02f);
            // Every text, quad, mesh button and ray input of the tile is listed for the fade
            // controller. A new piece of the tile is not in these arrays unless added here.
            Build.Set(root.GetComponent<MenuItemMeshFadeController>(),
                "textArray", new[] { title, description, percent, cancelText, sizeText, leftText, rightText },
                "meshRendererCtrlArray", new[] { cover, barBottom, barTop, cancelBackground, leftBackground, rightBackground },
                "allMeshButton", new[] { deleteButton },
                "allRayInput", new[] { cancel, left, right });
            return item;
        }
        #endregion

        #region Canvas hotspots
        /// <summary>
        /// The list with the canvas twins where a hotspot has one (text, image, audio mark, scene
        /// link, quiz, menu), as a MIManager prefab may map them instead of the mesh ones.
        /// </summary>
        public static MIDefineObject BuildCanvasHotspotDefine()
        {
            using (EngineLoop.BuildAsset())
            {
                // Starts from the mesh list and swaps canvas elements in by key; other keys keep
                // their mesh elements. This call also rebuilds the static audioPoint that the
                // canvas boxes below take, so it has to come first.
                MIDefineObject define = BuildHotspotDefine();
                // keys and elements are parallel: elements[i] is the element for keys[i].
                List<string> keys = (List<string>)Build.Get(define, "keys");
                MIElementBase[] elements = (MIElementBase[])Build.Get(define, "elements");
                elements[keys.IndexOf("mediaLink")] = UIHotspot<Hotspot_SceneLinkMarkUI>();
                elements[keys.IndexOf("textBox")] = TextBoxUI();
                elements[keys.IndexOf("imageBox")] = ImageBoxUI();
                Hotspot_AudioMarkUI audio = UIHotspot<Hotspot_AudioMarkUI>();
                Build.Set(audio, "audioPointPrefab", audioPoint);
                elements[keys.IndexOf("audio")] = audio;
                elements[keys.IndexOf("quiz")] = QuizUI();
                elements[keys.IndexOf("menu")] = MenuBoxUI();
                return define;
            }
        }

        /// <summary>
        /// A world-space canvas with the hotspot, its icon button (collider, ray reaction, streamed
        /// icon), its label and the icon/content switch (switcher: a HotspotOnOffAnimation type).
        /// </summary>
        private static T UIHotspot<T>(System.Type switcher = null) where T : HotspotElementUIBase
        {
            // Without a switcher type, the root gets a HotspotOnOffAnimation. A given type must
            // derive from it, since GetComponent<HotspotOnOffAnimation> below finds the switcher
            // through its base type.
            RectTransform root = Prefabs.UIChild(null, typeof(T).Name, typeof(Canvas), switcher ?? typeof(HotspotOnOffAnimation), typeof(T));
            root.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            // Scale 0.01 puts 100 canvas units in one world unit, so the 100 by 100 icon is one
            // unit wide.
            root.localScale = Vector3.one * 0.01f;
            RectTransform icon = Prefabs.UIChild(root, "TriggerIcon", typeof(Image), typeof(Button), typeof(BoxCollider), typeof(RayInputReaction));
            icon.sizeDelta = new Vector2(100f, 100f);
            // The collider matches the icon's 100 by 100 rect, with a depth of 1.
            icon.GetComponent<BoxCollider>().size = new Vector3(100f, 100f, 1f);
            RawImage iconImage = Prefabs.UIChild(icon, "Icon", typeof(RawImage)).GetComponent<RawImage>();
            StreamerUIRawImage streamer = Build.Add<StreamerUIRawImage>(iconImage.gameObject);
            Build.Set(streamer, "targetImage", iconImage, "defaultColor", Color.white);
            Text labelText = Prefabs.UIChild(root, "Label", typeof(Text)).GetComponent<Text>();
            // Moves the label 80 canvas units down, 0.8 world units at this scale.
            labelText.rectTransform.anchoredPosition = new Vector2(0f, -80f);

            Build.Set(root.GetComponent<HotspotOnOffAnimation>(), "iconTransform", icon);
            T hotspot = root.GetComponent<T>();
            Build.Set(hotspot,
                "parentContainer", root,
                "contentSwitcher", root.GetComponent<HotspotOnOffAnimation>(),
                "triggerIcon", icon.GetComponent<Button>(),
                "triggerIconStreamer", streamer,
                "triggerLabel", labelText);
            return hotspot;
        }

        private static Hotspot_SettingBoxUI SettingBox()
        {
            Hotspot_SettingBoxUI hotspot = UIHotspot<Hotspot_SettingBoxUI>();
            Build.Set(hotspot, "settingPanelPrefab", SettingPanel());
            return hotspot;
        }

        /// <summary>
        /// A content box root (box view on a background image) with its close button.
        /// </summary>
        private static T BoxUI<T>(string name) where T : BaseBoxUIView
        {
            // The root Image is the box background; the text box reads it back as textBackground.
            RectTransform root = Prefabs.UIChild(null, name, typeof(Image), typeof(T));
            Button close = UIText<Button>(root, "CloseButton", "Close");
            // UIText leaves targetGraphic unset, so the close button gets its own Image here.
            close.targetGraphic = close.GetComponent<Image>();
            T box = root.GetComponent<T>();
            Build.Set(box, "closeButton", close, "closeGameObject", close.gameObject, "boxRectTransform", root);
            return box;
        }

        private static Hotspot_TextBoxUI TextBoxUI()
        {
            TextBoxUIView box = BoxUI<TextBoxUIView>("TextBoxUIView");
            Build.Set(box,
                "textBackground", box.GetComponent<Image>(),
                "titleText", Prefabs.UIChild(box.transform, "Title", typeof(Text)).GetComponent<Text>(),
                "contentText", Prefabs.UIChild(box.transform, "Content", typeof(Text)).GetComponent<Text>());
            Hotspot_TextBoxUI hotspot = UIHotspot<Hotspot_TextBoxUI>();
            Build.Set(hotspot, "textBoxUIPrefab", box, "audioPointPrefab", audioPoint);
            return hotspot;
        }

        private static Hotspot_ImageBoxUI ImageBoxUI()
        {
            ImageBoxUIView box = BoxUI<ImageBoxUIView>("ImageBoxUIView");
            RawImage image = Prefabs.UIChild(box.transform, "Image", typeof(RawImage)).GetComponent<RawImage>();
            StreamerUIRawImage streamer = Build.Add<StreamerUIRawImage>(image.gameObject);
            Build.Set(streamer, "targetImage", image, "defaultColor", Color.white);
            Build.Set(box, "imageStreamer", streamer);
            Hotspot_ImageBoxUI hotspot = UIHotspot<Hotspot_ImageBoxUI>();
            Build.Set(hotspot, "imageBoxUIPrefab", box, "audioPointPrefab", audioPoint);
            return hotspot;
        }

        private static Hotspot_QuizBoxUI QuizUI()
        {
            QuizBoxUIView box = BoxUI<QuizBoxUIView>("QuizBoxUIView");
            RectTransform question = Prefabs.UIChild(box.transform, "Question", typeof(Image));
            // The answer grid and its CanvasGroup share one object.
            RectTransform grid = Prefabs.UIChild(box.transform, "Answers", typeof(GridLayoutGroup), typeof(CanvasGroup));
            List<QuizBoxUIAnswer> answers = new List<QuizBoxUIAnswer>();
            for (int i = 0; i < 4; i++)
            {
                // Labels start empty; answerText takes each button's child Text.
                Button button = UIText<Button>(grid, "Answer" + (i + 1), string.Empty);
                QuizBoxUIAnswer answer = Build.Add<QuizBoxUIAnswer>(button.gameObject);
                // The BoxCollider is added here, as UIText gives none.
                Build.Set(answer, "answerButton", button, "answerButtonCollider", Build.Add<BoxCollider>(button.gameObject),
                    "answerText", button.GetComponentInChildren<Text>(), "answerImage", button.GetComponent<Image>());
                answers.Add(answer);
            }
            Build.Set(box,
                "questionText", Prefabs.UIChild(question, "Text", typeof(Text)).GetComponent<Text>(),
                "questionTextBackground", question.GetComponent<Image>(),
                "questionContainer", question,
                "answerGridLayoutGroup", grid.GetComponent<GridLayoutGroup>(),
                "answerScripts", answers,
                "answerCanvasGroup", grid.GetComponent<CanvasGroup>());
            Hotspot_QuizBoxUI hotspot = UIHotspot<Hotspot_QuizBoxUI>();
            Build.Set(hotspot, "quizBoxUIPrefab", box, "audioPointPrefab", audioPoint);
            return hotspot;
        }

        /// <summary>
        /// The canvas menu: a box (faded by the menu switcher) with the paging manager and its page
        /// slots, and the page, slider and scene tile it copies.
        /// </summary>
        private static Hotspot_MenuBoxUI MenuBoxUI()
        {
            MenuBoxUIView box = BoxUI<MenuBoxUIView>("MenuBoxUIView");
            // The CanvasGroup through which the menu switcher fades the box.
            Build.Add<CanvasGroup>(box.gameObject);
            UIPagingManager paging = Prefabs.UIChild(box.transform, "Paging", typeof(UIPagingManager)).GetComponent<UIPagingManager>();
            RectTransform left = Prefabs.UIChild(paging.transform, "PageLeft"), right = Prefabs.UIChild(paging.transform, "PageRight");
            // Side page slots are 1200 canvas units from the center, which makes 12 world units
            // under a 0.01-scaled canvas, the same as the mesh menu.
            left.anchoredPosition = new Vector2(-1200f, 0f);
            right.anchoredPosition = new Vector2(1200f, 0f);
            Build.Set(paging, "parent", Prefabs.UIChild(paging.transform, "PageCenter"), "sourceLeft", left, "sourceRight", right);
            // The page, slider and dot are built without a parent, as patterns.
            RectTransform page = Prefabs.UIChild(null, "UIPageItem", typeof(CanvasGroup), typeof(GridLayoutGroup), typeof(UIPageItem));
            Build.Set(page.GetComponent<UIPageItem>(), "rectTransform", page, "canvasGroup", page.GetComponent<CanvasGroup>());
            RectTransform slider = Prefabs.UIChild(null, "UIPagingSlider", typeof(UIPagingSlider));
            Build.Set(slider.GetComponent<UIPagingSlider>(),
                "nextButton", UIText<Button>(slider, "NextPage", ">"),
                "previousButton", UIText<Button>(slider, "PreviousPage", "<"),
                "pageIndicatorPrefab", Prefabs.UIChild(null, "PageIndicator", typeof(Image)).GetComponent<Image>(),
                "pageIndicatorGroup", Prefabs.UIChild(slider, "Indicators", typeof(HorizontalLayoutGroup)));
            // The slider goes 400 canvas units below the box.
            Build.Set(box,
                "contentPagePrefab", page.GetComponent<UIPageItem>(),
                "contentPagingManager", paging,
                "contentPagingSliderPrefab", slider.GetComponent<UIPagingSlider>(),
                "sliderRelativePosition", new Vector3(0f, -400f, 0f),
                "sceneItemPrefab", MenuTileUI());
            // The menu hotspot uses MenuOnOffAnim as its switcher.
            Hotspot_MenuBoxUI hotspot = UIHotspot<Hotspot_MenuBoxUI>(typeof(MenuOnOffAnim));
            Build.Set(hotspot, "menuBoxUIPrefab", box);
            return hotspot;
        }

        /// <summary>
        /// A canvas scene tile: a 16:9 cover hanging from its top edge, and the groups by status.
        /// </summary>
        private static MenuMediaItemUIView MenuTileUI()
        {
            RectTransform root = Prefabs.UIChild(null, "MenuMediaItemUIView", typeof(MenuMediaItemUIView));
            RawImage cover = Prefabs.UIChild(root, "Cover", typeof(RawImage), typeof(CornerCutEffect), typeof(StreamerUIRawImage)).GetComponent<RawImage>();
            // Pivot at the top center, so the 320 by 180 (16:9) cover hangs down from its
            // position.
            cover.rectTransform.pivot = new Vector2(0.5f, 1f);
            cover.rectTransform.sizeDelta = new Vector2(320f, 180f);
            // With ScaleType.None the streamer does not resize. The CornerCutEffect on the same
            // image, handed over as cornerEffect, can crop the cover through its UV scale.
            Build.Set(cover.GetComponent<StreamerUIRawImage>(), "targetImage", cover, "scaleType", StreamerUIRawImage.ScaleType.None);
            RectTransform delete = Prefabs.UIChild(root, "DeleteGroup"), size = Prefabs.UIChild(root, "FileSizeGroup"), play = Prefabs.UIChild(root, "PlayReadyGroup"),
                ready = Prefabs.UIChild(root, "DownloadReadyGroup"), loading = Prefabs.UIChild(root, "DownloadingGroup"), wait = Prefabs.UIChild(root, "LoadingGroup");
            Button download = UIText<Button>(ready, "TileDownload", string.Empty);
            RectTransform stream = Prefabs.UIChild(ready, "TileStream");
            // Field names are taken as spelled in MenuMediaItemUIView.
            Build.Set(root.GetComponent<MenuMediaItemUIView>(),
                "titleText", TextUI(root, "Title"), "descriptionText", TextUI(root, "Description"),
                "backgroundImage", cover, "backgroundImageStreamer", cover.GetComponent<StreamerUIRawImage>(), "cornerEffect", cover.GetComponent<CornerCutEffect>(),
                "deleteGroup", delete.gameObject, "deleteButton", UIText<Button>(delete, "TileDelete", "Delete"),
                "fileSizeGroup", size.gameObject, "totalDataSizeText", TextUI(size, "TotalSize"),
                "playReadyGroup", play.gameObject, "playButton", UIText<Button>(play, "TilePlay", "Play"),
                "downloadReadyGroup", ready.gameObject, "downloadButtonGO", download.gameObject, "downloadButton", download,
                "downloadButtonText", download.GetComponentInChildren<Text>(),
                "streamingButtonGO", stream.gameObject, "streamingButton", UIText<Button>(stream, "TileStreamButton", "Stream"),
                "downloadingGroup", loading.gameObject, "progressBarPercent", Prefabs.UIChild(loading, "Bar"), "percentText", TextUI(loading, "Percent"),
                "cancalLoadButton", UIText<Button>(loading, "TileCancel", "Cancel"), "downloadedDataSizeText", TextUI(loading, "Downloaded"),
                "loadingGroup", wait.gameObject);
            return root.GetComponent<MenuMediaItemUIView>();
        }

        private static Text TextUI(Transform parent, string name)
        {
            return Prefabs.UIChild(parent, name, typeof(Text)).GetComponent<Text>();
        }

        private static UserSettingPanel SettingPanel()
        {
            RectTransform root = Prefabs.UIChild(null, "UserSettingPanel", typeof(Image), typeof(UserSettingPanel));
            root.sizeDelta = new Vector2(600f, 700f);
            UserSettingPanel panel = root.GetComponent<UserSettingPanel>();
            // closeButton is a public field and is set directly.
            panel.closeButton = UIText<Button>(root, "Close", "Close");

            // The dropdown and its list items take the ray; their confirm clicks them through the wrappers (inspector calls).
            RectTransform quality = Prefabs.UIChild(root, "StreamQualityGroup");
            ModifiedDropdownUI dropdown = Prefabs.UIChild(quality, "StreamQuality", typeof(Image), typeof(ModifiedDropdownUI), typeof(DropdownWrapper), typeof(BoxCollider), typeof(RayInputReaction)).GetComponent<ModifiedDropdownUI>();
            // A persistent call like one made in the inspector, stored with the panel, so each
            // copy keeps calling its own wrapper's Click.
            PersistentCalls.Add(dropdown.GetComponent<RayInputReaction>(), "onConfirmEvent", dropdown.GetComponent<DropdownWrapper>(), "Click");
            RectTransform template = Prefabs.UIChild(dropdown.transform, "Template", typeof(Image));
            Toggle item = Prefabs.UIChild(template, "Item", typeof(Toggle), typeof(ToggleWrapper), typeof(BoxCollider), typeof(RayInputReaction)).GetComponent<Toggle>();
            PersistentCalls.Add(item.GetComponent<RayInputReaction>(), "onConfirmEvent", item.GetComponent<ToggleWrapper>(), "Click");
            Prefabs.UIChild(item.transform, "Item Label", typeof(Text));
            // uGUI's Dropdown copies the template to show its list; the template itself stays
            // inactive.
            template.gameObject.SetActive(false);
            Text caption = Prefabs.UIChild(dropdown.transform, "Label", typeof(Text)).GetComponent<Text>();
            Build.Set(dropdown, "m_Template", template, "m_CaptionText", caption);

            RectTransform blocker = Prefabs.UIChild(root, "OptionBlocker", typeof(Image), typeof(BoxCollider), typeof(RayInputReaction));
            // The blocker starts hidden.
            blocker.gameObject.SetActive(false);

            // Group sets each row object into the named panel field and returns it as the
            // control's parent. Field names are taken as spelled in UserSettingPanel.
            Build.Set(panel,
                "rectTransform", root,
                "backgroundImage", root.GetComponent<Image>(),
                "controllerToggle", UIText<Toggle>(Group(root, "ControllerGroup", panel, "controllerGroup"), "ControllerToggle", "Controller"),
                "googleAnalyticToggle", UIText<Toggle>(Group(root, "AnalyticGroup", panel, "googleAnalyticGroup"), "AnalyticToggle", "Analytics"),
                "streamingToggle", UIText<Toggle>(Group(root, "StreamingGroup", panel, "streamingGoup"), "StreamingToggle", "Streaming"),
                "streamQualityGroup", quality.gameObject,
                "streamQualityRayReaction", dropdown.GetComponent<RayInputReaction>(),
                "streamQualityDropdown", dropdown,
                "streamQualityDropdownWrapper", dropdown.GetComponent<DropdownWrapper>(),
                "downloadAllToggle", UIText<Toggle>(Group(root, "DownloadAllGroup", panel, "downloadAllGroup"), "DownloadAllToggle", "Download all media"),
                "resetSettingButton", UIText<Button>(Group(root, "ResetSettingGroup", panel, "resetSettingGroup"), "ResetSetting", "Reset settings"),
                "imprintButton", UIText<Button>(Group(root, "ImprintGroup", panel, "imprintGroup"), "Imprint", "Imprint"),
                "privacyPolicyButton", UIText<Button>(Group(root, "PrivacyPolicyGroup", panel, "privacyPolicyGroup"), "PrivacyPolicy", "Privacy policy"),
                "cookieNoticeButton", UIText<Button>(Group(root, "CookieNoticeGroup", panel, "cookieNoticeGroup"), "CookieNotice", "Cookie notice"),
                "dropdownBackgroundImage", template.GetComponent<Image>(),
                "dropdownBackgroundHighlightImage", item.gameObject.AddComponent<Image>(),
                "dropdownText", caption,
                "blockOverlayGO", blocker.gameObject,
                "blockPanelReaction", blocker.GetComponent<RayInputReaction>(),
                "textUIPrefab", TextOverlay());
            return panel;
        }

        /// <summary>
        /// An option row: a group object set into the panel's field and returned as the parent of its control.
        /// </summary>
        private static RectTransform Group(RectTransform parent, string name, UserSettingPanel panel, string field)
        {
            RectTransform group = Prefabs.UIChild(parent, name);
            Build.Set(panel, field, group.gameObject);
            return group;
        }

        /// <summary>
        /// A uGUI control with a text label under it.
        /// </summary>
        private static T UIText<T>(RectTransform parent, string name, string text) where T : Selectable
        {
            T control = Prefabs.UIChild(parent, name, typeof(Image), typeof(T)).GetComponent<T>();
            Prefabs.UIChild(control.transform, "Text", typeof(Text)).GetComponent<Text>().text = text;
            return control;
        }

        private static TextBoxScrollUIView TextOverlay()
        {
            RectTransform root = Prefabs.UIChild(null, "TextBoxScrollUIView", typeof(Image), typeof(TextBoxScrollUIView));
            Text title = Prefabs.UIChild(root, "Title", typeof(Text)).GetComponent<Text>();
            RectTransform viewport = Prefabs.UIChild(root, "Viewport", typeof(ScrollRect));
            RectTransform content = Prefabs.UIChild(viewport, "Content");
            Text line = Prefabs.UIChild(content, "Line", typeof(Text)).GetComponent<Text>();
            // Vertical scrolling only.
            Build.Set(viewport.GetComponent<ScrollRect>(), "m_Content", content, "m_Horizontal", false);
            Build.Set(root.GetComponent<TextBoxScrollUIView>(),
                "closeButton", UIText<Button>(root, "Close", "Close"),
                "boxRectTransform", root,
                "textBackground", root.GetComponent<Image>(),
                "titleText", title,
                "contentParent", content,
                "contentTextInitInstance", line,
                "boxScrollRect", viewport.GetComponent<ScrollRect>());
            return root.GetComponent<TextBoxScrollUIView>();
        }
        #endregion

        #region Watermarks
        private static WatermarkSprite WatermarkSprite()
        {
            GameObject root = Build.Go("WatermarkSprite", null, typeof(SpriteRenderer), typeof(WatermarkSprite));
            Texture2D texture = Build.Blank("watermark");
            // The sprite covers the whole texture, with its pivot in the middle.
            root.GetComponent<SpriteRenderer>().sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            return root.GetComponent<WatermarkSprite>();
        }

        private static WatermarkText WatermarkText()
        {
            GameObject root = Build.Go("WatermarkText", null, typeof(MeshRenderer), typeof(TextMesh), typeof(WatermarkText));
            // The watermark's text field points at the TextMesh on the same object.
            Build.Set(root.GetComponent<WatermarkText>(), "text", root.GetComponent<TextMesh>());
            return root.GetComponent<WatermarkText>();
        }
        #endregion
    }
}
