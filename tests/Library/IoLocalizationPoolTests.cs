// Library jobs A9–A12: file storage, resources and asset bundles, localized text, object pooling.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GalvaRio;
using GalvaRio.IO;
using GalvaRio.Localization;
using GalvaRio.Network;
using GalvaRio.ObjectPool;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Library
{
    public class IoLocalizationPoolTests
    {
        [Fact] // A9
        public void FileStorage_WritesTheLatestSave_ThenReadsCopiesAndMoves()
        {
            string dir = Lib.Reset();
            // Neither "sub" nor "sub/deep" is created by the test, so the later reads pass only if
            // Save creates the missing folders itself.
            string text = Path.Combine(dir, "sub", "deep", "a.txt"), bytes = Path.Combine(dir, "sub", "b.bin"), empty = Path.Combine(dir, "empty.txt");
            // The same path is saved twice, and the assertions expect the second text to win.
            FileManager.Save("first", text);
            FileManager.Save("second", text);
            // Bytes 65 and 66 are ASCII "A" and "B", which is why this binary file is later
            // compared as the text "AB".
            FileManager.Save(new byte[] { 65, 66 }, bytes);
            // Nothing is read until both WaitFile calls have returned with the expected contents.
            Lib.WaitFile(text, "second");
            Lib.WaitFile(bytes, "AB");
            // This zero-length file is written directly, so ExistFile can be checked against an
            // existing but empty file.
            File.WriteAllText(empty, "");

            Assert.Equal("second", FileManager.LoadFileText(text));
            // Loading a path that does not exist is expected to return an empty string rather than
            // throw.
            Assert.Equal("", FileManager.LoadFileText(Path.Combine(dir, "none.txt")));
            // Passing true as the second argument also rejects the empty file, while a blank or
            // null path gives false for either form.
            Assert.Equal((true, true, false, false, false), (FileManager.ExistFile(text, true), FileManager.ExistFile(empty), FileManager.ExistFile(empty, true), FileManager.ExistFile(" "), FileManager.ExistFile(null)));
            // The copy is recursive: the "deep/a.txt" two levels down must show up under "copy".
            FileManager.CopyDirectory(Path.Combine(dir, "sub"), Path.Combine(dir, "copy"));
            FileManager.CopyFile(text, Path.Combine(dir, "c.txt"));
            FileManager.MoveFile(Path.Combine(dir, "c.txt"), Path.Combine(dir, "d.txt"));
            // The source is deleted only after copying, and "copy/b.bin" is still read below, so
            // the copy does not depend on the original.
            FileManager.DeleteFile(bytes);
            Assert.Equal("second", File.ReadAllText(Path.Combine(dir, "copy", "deep", "a.txt")));
            Assert.Equal("AB", File.ReadAllText(Path.Combine(dir, "copy", "b.bin")));
            Assert.Equal((false, true, false), (File.Exists(Path.Combine(dir, "c.txt")), File.Exists(Path.Combine(dir, "d.txt")), File.Exists(bytes)));
        }

        /// <summary>
        /// A 0-byte file should report 0, 100 bytes should report 1, and 5*512*1024 = 2,621,440
        /// bytes should report 2.
        /// </summary>
        [Theory] // A9
        [InlineData(0, 0)]
        [InlineData(100, 1)]
        [InlineData(5 * 512 * 1024, 2)]
        public void FileSize_IsInWholeMegabytes_AtLeastOneForAnyContent(int length, int megabytes)
        {
            string path = Path.Combine(Lib.Reset(), "f.bin");
            File.WriteAllBytes(path, new byte[length]);
            Assert.Equal(megabytes, FileManager.GetFileSize(path));
        }

        [Fact] // A10
        public void ResourcesAndBundles_GiveTheNamedAsset_OrNull()
        {
            string dir = Lib.Reset();
            Host host = Lib.Host();
            GameObject prefab, loaded = null;
            using (EngineLoop.BuildAsset())
                prefab = new GameObject("Thing");
            // Both start as the non-null prefab, so a later Assert.Null proves the callback really
            // ran and passed null, instead of never running.
            GameObject missing = prefab, none = prefab;
            Resources.Register("Prefabs/Thing", prefab);

            // Without a host the load completes inside the constructor: the callback has fired,
            // and finished and success are set, before the next line.
            var sync = new ResourceLoader<GameObject>("Prefabs/Thing", g => loaded = g);
            Assert.Same(prefab, loaded);
            Assert.True(sync.finished && sync.success);
            new ResourceLoader<GameObject>("Prefabs/None", g => missing = g);
            Assert.Null(missing);
            // Cleared so that the asynchronous load below has to set it again.
            loaded = null;
            // With a host, the callback has not run when the constructor returns; Play.Until keeps
            // stepping until finished is set.
            var async = new ResourceLoader<GameObject>(host, "Prefabs/Thing", g => loaded = g);
            Assert.Null(loaded);
            Play.Until(() => async.finished);
            Assert.Same(prefab, loaded);

            // The bundle folder path is joined with '/' trims, so it is given relative to the working folder here.
            Application.streamingAssetsPath = Path.GetRelativePath(Environment.CurrentDirectory, Path.Combine(dir, "streaming"));
            // The "N" format gives 32 hex digits with no hyphens, so every run uses a new bundle
            // name, which the container has not seen before.
            string bundle = "bundle" + Guid.NewGuid().ToString("N");
            // File.WriteAllText does not create folders, so the bundle folder is made first.
            Directory.CreateDirectory(NetworkConstant.PATH_ASSETBUNDLE);
            // The bundle's JSON lists only "Cube", so the later request for "Sphere" must yield
            // null.
            File.WriteAllText(Path.Combine(NetworkConstant.PATH_ASSETBUNDLE, bundle), "{\"assets\":[\"Cube\"]}");
            GameObject cube = null, cubeAsync = null;
            new AssetBundleLoader<GameObject>(bundle, "Cube", g => cube = g);
            var bundleAsync = new AssetBundleLoader<GameObject>(host, bundle, "Cube", g => cubeAsync = g);
            new AssetBundleLoader<GameObject>(bundle, "Sphere", g => none = g);
            Play.Until(() => bundleAsync.finished);

            Assert.Equal("Cube", cube.name);
            Assert.Same(cube, cubeAsync);
            Assert.Null(none);
            // Repeated lookups of one name return the same instance, and an unknown name returns
            // null.
            Assert.Same(AssetBundleContainer.GetBundle(bundle), AssetBundleContainer.GetBundle(bundle));
            Assert.Null(AssetBundleContainer.GetBundle("none" + bundle));
        }

        /// <summary>
        /// Each language gets a base JSON table plus one extra table under the header "Menu",
        /// registered as "Localization/" followed by the code.
        /// </summary>
        private static void RegisterLanguage(string code, string text, string menuText)
        {
            var asset = ScriptableObject.CreateInstance<LocalizationAsset>();
            asset.baseText = new TextAsset(text);
            asset.extraText = new[] { new TextAsset(menuText) };
            asset.extraTextHeader = new[] { "Menu" };
            Resources.Register("Localization/" + code, asset);
        }

        [Fact] // A11
        public void LocalizedText_ComesFromTheChosenLanguage_ThenTheDefault_ThenTheKey()
        {
            Lib.Reset();
            // The private static _instance is cleared by reflection so a reader left by another
            // test is not reused; the finally block clears it again.
            FieldInfo reader = typeof(LocalizeReader).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic);
            reader.SetValue(null, null);
            var list = ScriptableObject.CreateInstance<LocalizationAvailableList>();
            list.availableLanCodeList = new List<string> { "en-US", "de-DE" };
            Resources.Register("Localization/LocalizationList", list);
            // English defines "Back" but German does not, and neither defines "Try_Again", which
            // sets up the fallbacks checked below.
            RegisterLanguage("en-US", "{\"OK\":\"OK\",\"Back\":\"Go back\",\"PrepareScene_DownloadFile_Size\":\"{0} MB to download\"}", "{\"Title\":\"Menu\"}");
            RegisterLanguage("de-DE", "{\"OK\":\"Gut\",\"PrepareScene_DownloadFile_Size\":\"{0} MB laden\"}", "{\"Other\":\"Anderes\"}");
            try
            {
                // Before any switch, the English text is expected, with "12" filling the {0} slot.
                Assert.Equal("12 MB to download", LocalizeReader.GetString(LocalizeReader.LCKeys.PrepareScene_DownloadFile_Size, "12"));
                LocalizeReader.SwitchLanguage("de-DE");
                Assert.Equal("12 MB laden", LocalizeReader.GetString(LocalizeReader.LCKeys.PrepareScene_DownloadFile_Size, "12"));
                // "Back" falls back to the English text, and "Try_Again", which neither language
                // defines, comes back as the key name itself.
                Assert.Equal(("Gut", "Go back", "Try_Again"), (LocalizeReader.GetString(LocalizeReader.LCKeys.OK), LocalizeReader.GetString(LocalizeReader.LCKeys.Back), LocalizeReader.GetString(LocalizeReader.LCKeys.Try_Again)));
                // The German "Menu" table lacks "Title", so the English value is used; an unknown
                // header returns the key.
                Assert.Equal(("Menu", "Anderes", "Title"), (LocalizeReader.GetStringExtra("Menu", "Title"), LocalizeReader.GetStringExtra("Menu", "Other"), LocalizeReader.GetStringExtra("None", "Title")));
                Assert.Equal("de-DE", LocalizeReader.GetCultureInfo().Name);

                Text label = null;
                Lib.Scene(() =>
                {
                    label = new GameObject("Label", typeof(RectTransform)).AddComponent<Text>();
                    // The format wraps the translated value, so "OK" in German should show as
                    // "[Gut]".
                    label.gameObject.AddComponent<LocalizableText>().Set("translateKey", "OK").Set("format", "[{0}]");
                });
                // The label is checked only after one engine step has run.
                EngineLoop.Step();
                Assert.Equal("[Gut]", label.text);
                LocalizeReader.SwitchToDefaultLanguage();
                Assert.Equal("OK", LocalizeReader.GetString("OK"));
            }
            finally
            {
                reader.SetValue(null, null);
            }
        }

        [Fact] // A12
        public void ObjectPool_ReusesReturnedInstances_AndTypedObjects()
        {
            Lib.Reset();
            // The pool is emptied first so instances from earlier tests cannot be handed out.
            ObjectPoolSystem.ClearObjectPooling();
            GameObject prefab;
            using (EngineLoop.BuildAsset())
            {
                prefab = new GameObject("Item");
                // The collider lets the typed retrieve below return a component of the pooled
                // object.
                prefab.AddComponent<BoxCollider>();
            }
            Transform parent = new GameObject("List").transform, pool = new GameObject("Pool").transform;
            ObjectPoolSystem.SetPoolingParent(pool);

            GameObject first = ObjectPoolSystem.RetrieveFromPooling(prefab, parent, new Vector3(1, 2, 3));
            Assert.Equal((parent, new Vector3(1, 2, 3), true), (first.transform.parent, first.transform.localPosition, first.activeSelf));
            // Returning an instance moves it under the pool parent and deactivates it.
            ObjectPoolSystem.AddToPooling(prefab, first);
            Assert.Equal((pool, false), (first.transform.parent, first.activeSelf));
            // The position argument is omitted here, and the reused instance is expected at the
            // zero local position.
            BoxCollider again = ObjectPoolSystem.RetrieveFromPooling<BoxCollider>(prefab, parent);
            Assert.Same(first, again.gameObject);
            Assert.Equal((parent, Vector3.zero, true), (first.transform.parent, first.transform.localPosition, first.activeSelf));
            // The pool is empty again, so this is a new instance; the last argument false leaves
            // it inactive.
            GameObject second = ObjectPoolSystem.RetrieveFromPooling(prefab, parent, Vector3.zero, false);
            Assert.NotSame(first, second);
            Assert.False(second.activeSelf);

            var list = new List<int>();
            // Plain objects are pooled by type, and a second retrieve on an empty pool gives null.
            ObjectPoolSystem.AddToPooling(typeof(List<int>), list);
            Assert.Same(list, ObjectPoolSystem.RetrieveFromPooling<List<int>>());
            Assert.Null(ObjectPoolSystem.RetrieveFromPooling<List<int>>());

            ObjectPoolSystem.AddToPooling(prefab, second);
            ObjectPoolSystem.ClearObjectPooling();
            EngineLoop.Step();
            // Unity's overloaded == reports a destroyed object as null, so clearing destroyed the
            // pooled instance by the time the step ran.
            Assert.True(second == null);
            Assert.NotSame(second, ObjectPoolSystem.RetrieveFromPooling(prefab, parent, Vector3.zero));
        }
    }
}
