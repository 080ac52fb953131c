/*
 * Shows a single error dialog for the preparation scene and carries out the user's answer. With a
 * restart option, "try again" issues the restart command; the other button, like the single button
 * without restart, either returns to the project library or quits the app, depending on whether
 * the library is enabled. Only the first call to SpawnErrorDialog shows anything, and every later
 * call is ignored.
 */
using PanoramaVideoDemo.Analytics;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using UnityEngine;

using GalvaRio;

namespace PanoramaVideoDemo.ScenePrepare {

    public class PrepareSceneDialogProcessor : MonoBehaviour {

        /// <summary>
        /// Latch that stays set for the life of this component, so repeated errors do not stack
        /// dialogs.
        /// </summary>
        private bool errorDialogShowed = false;

        private void Start() {

        }

        /// <summary>
        /// The label matches what QuitApp will do: "Back" when the project library is on, "Close
        /// App" otherwise.
        /// </summary>
        private string GetNoText() {
            if (!DataContainer.instance.enableProjectLibrary) {
                return LocalizeReader.GetString(LocalizeReader.LCKeys.Close_App);
            }else {
                return LocalizeReader.GetString(LocalizeReader.LCKeys.Back);
            }
        }

        public void SpawnErrorDialog(string errorUserMsg, bool showRestart) {
            if (errorDialogShowed)
                return;

            if (showRestart) {
                UserHUDManager.instance.ShowSimpleDialog(errorUserMsg, true, ErrorDialogResponse, LocalizeReader.GetString(LocalizeReader.LCKeys.Try_Again), GetNoText());
            }else {
                UserHUDManager.instance.ShowSimpleDialog(errorUserMsg, false, QuitApp, GetNoText());
            }

            if (!errorDialogShowed) {
                errorDialogShowed = true;
            }
        }

        /// <summary>
        /// A true answer means "try again"; any other answer ends the same way as the single-button
        /// dialog.
        /// </summary>
        private void ErrorDialogResponse(bool result) {
            if (result) {
                CommandExecuter.ExecuteCommand(Model.CommandType.reStart);
            }else {
                QuitApp(false);
            }
        }

        private void QuitApp(bool result) {
            if (DataContainer.instance.enableProjectLibrary) {
                CommandExecuter.ExecuteCommand(Model.CommandType.backToLibrary);
            }
            else {
                Application.Quit();
            }
        }


    }
}
