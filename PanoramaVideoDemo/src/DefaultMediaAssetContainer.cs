/*
 * Supplies default colors, button textures and a sound from one ScriptableObject asset, loaded
 * through ResourceLoader under RESOURCE_SUB_PATH. Load hands a callback to the loader, and
 * instance is set only when that callback runs. Until then, every static getter falls back: colors
 * to built-in values and textures to null. GetTextureByCommand maps command types to the button
 * textures in the same way and also gives null before loading.
 */
using GalvaRio.IO;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo
{
    // Container for media resources used as default/fall back
    [CreateAssetMenu(menuName = "Player360/DefaultMediaAsset", fileName = "DefaultMediaAsset")]
    public class DefaultMediaAssetContainer : ScriptableObject
    {
        private const string RESOURCE_SUB_PATH = "DefaultMediaAsset";

        public static DefaultMediaAssetContainer instance { get; private set; }

        /// <summary>
        /// The null check is the only guard against reloading, so a second call made before the
        /// first callback has set instance starts another loader.
        /// </summary>
        public static void Load()
        {
            if (instance == null)
            {
                new ResourceLoader<DefaultMediaAssetContainer>(RESOURCE_SUB_PATH, result =>
                {
                    instance = result;
                });
            }
        }

        [Header("Color")]
        [SerializeField]
        private Color primaryColor;

        [SerializeField]
        private Color darkShade;

        [SerializeField]
        private Color lightShade;

        [SerializeField]
        private Color darkAccent;

        [SerializeField]
        private Color lightAccent;

        [SerializeField]
        private Color successColor;

        [SerializeField]
        private Color failColor;

        [Header("Texture")]
        [SerializeField]
        private Texture2D closeButtonTexture;

        [SerializeField]
        private Texture2D playButtonTexture,
                            pauseButtonTexture,
                            homeButtonTexture,
                            backButtonTexture,
                            forwardButtonTexture,
                            libraryButtonTexture,
                            fastForwardButtonTexture,
                            fastBackwardButtonTexture;

        [SerializeField]
        private Texture2D successMarkTexture,
                            failMarkTexture;

        [Header("AudioClips")]
        [SerializeField]
        private AudioClip defaultSound;

        #region Color

        /// <summary>
        /// The ?. and ?? fallbacks apply only while instance is null. For example, colorPrimary
        /// then returns (0, 156, 246) over 255, about (0, 0.612, 0.965). Once the asset is loaded,
        /// the serialized field is returned even if it was left at its default.
        /// </summary>
        public static Color colorPrimary
        {
            get { return instance?.primaryColor ?? new Color(0 / 255f, 156 / 255f, 246 / 255f); }
        }

        public static Color colorDarkShade
        {
            get { return instance?.darkShade ?? new Color(20 / 255f, 20 / 255f, 20 / 255f); }
        }

        public static Color colorDarkAccent
        {
            get { return instance?.darkAccent ?? new Color(62 / 255f, 76 / 255f, 85 / 255f); }
        }

        public static Color colorLightShade
        {
            get { return instance?.lightShade ?? Color.white; }
        }

        public static Color colorLightAccent
        {
            get { return instance?.lightAccent ?? new Color(222 / 255f, 232 / 255f, 239 / 255f); }
        }

        public static Color colorSuccess
        {
            get { return instance?.successColor ?? Color.green; }
        }

        public static Color colorFail
        {
            get { return instance?.failColor ?? Color.red; }
        }

        #endregion Color

        #region Texture

        /// <summary>
        /// Unlike the colors, textures have no built-in fallback, so they are null before loading
        /// or when the field is unassigned.
        /// </summary>
        public static Texture2D textureClose
        {
            get { return instance?.closeButtonTexture; }
        }

        public static Texture2D textureSuccess
        {
            get { return instance?.successMarkTexture; }
        }

        public static Texture2D textureFail
        {
            get { return instance?.failMarkTexture; }
        }

        /// <summary>
        /// back and previous both get backButtonTexture. Any command type not listed in the switch
        /// falls through to null, as does a call made before loading.
        /// </summary>
        public static Texture2D GetTextureByCommand(CommandType cType)
        {
            if (ReferenceEquals(instance, null))
                return null;

            switch (cType)
            {
                case CommandType.back:
                    return instance.backButtonTexture;
                case CommandType.previous:
                    return instance.backButtonTexture;
                case CommandType.forward:
                    return instance.forwardButtonTexture;
                case CommandType.home:
                    return instance.homeButtonTexture;
                case CommandType.backToLibrary:
                    return instance.libraryButtonTexture;
                // playPause has no texture of its own and always shows the play texture, whatever
                // the playback state.
                case CommandType.playPause:
                case CommandType.play:
                    return instance.playButtonTexture;
                case CommandType.pause:
                    return instance.pauseButtonTexture;
                case CommandType.fastForward:
                    return instance.fastForwardButtonTexture;
                case CommandType.fastBackward:
                    return instance.fastBackwardButtonTexture;
            }
            return null;
        }

        #endregion Texture
    }
}
