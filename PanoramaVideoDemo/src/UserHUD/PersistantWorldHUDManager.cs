/*
 * Keeps world-space dialogs on a stack, so only the newest is visible. A new dialog hides and
 * stacks the current one. Each frame, Update checks whether the current dialog has closed and, if
 * so, pops and unhides the previous one. A scene change closes the current dialog and every
 * stacked one. A follower is bound to the head node in Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using GalvaRio;
using GalvaRio.ExComponent;
using PanoramaVideoDemo.UserRig;
using PanoramaVideoDemo.UserHUD.HUDDialog;
using XRNode = UnityEngine.XR.XRNode;
using UnityEngine.SceneManagement;

namespace PanoramaVideoDemo.UserHUD
{
    public class PersistantWorldHUDManager : MonoBehaviour
    {
        [SerializeField] private TransformFollower camFollower = null;

        /* dialog */

        [Header("Dialog")]

        [SerializeField] private Transform dialogContainer;
        private Stack<DialogBase> createdDialogStack = new Stack<DialogBase>();

        // If you need any more dialog to do other jobs, please add another ref
        [SerializeField] private SimpleDialogMesh simpleDialogPrefab;

        private DialogBase currentDialog;

        /* events */

        private void Awake()
        {
            // Subscribed with a lambda and never removed, so the handler lives as long as the
            // scene manager events do.
            SceneManager.activeSceneChanged += (x, y) => // 逻辑和Panel类似
            {
                DestroyAllDialog();
            };
        }

        private void Start()
        {
            camFollower.SetSourceTransform(UserRigManager.GetNodeTransform(XRNode.Head));
        }

        /* actions */

        public SimpleDialogMesh ShowSimpleDialog(string content, bool isTrueFalse, System.Action<bool> responseAction,
            string okButtonText = null, string cancelButtonText = null)
        {
            // Re-showing a simple dialog with the same text closes the old one first, so identical
            // dialogs do not pile up on the stack.
            if (currentDialog != null && currentDialog is SimpleDialogMesh
                && (currentDialog as SimpleDialogMesh).GetText().Equals(content))
            {
                currentDialog.CloseDialogImmediate();
                currentDialog = null;
            }

            SimpleDialogMesh returnObj =
                simpleDialogPrefab.CreateDialog(content, isTrueFalse,
                okButtonText, cancelButtonText, responseAction, dialogContainer);

            PushNewDialog(returnObj);

            return returnObj;
        }

        public void PushNewDialog(DialogBase newDialog)
        {
            // A null dialog leaves the current dialog and the stack unchanged.
            if (newDialog == null) return;

            if (currentDialog != null)
            {
                currentDialog.SetHide(true);
                createdDialogStack.Push(currentDialog);
            }
            currentDialog = newDialog;
        }

        public Transform GetDialogContainer()
        {
            return dialogContainer;
        }

        /* triggers*/

        private void Update()
        {
            // The cast compares the raw reference and skips Unity's destroyed-object check, so
            // only a truly unassigned field returns early.
            if ((object)currentDialog == null) return;
            if (currentDialog.closed)
            {
                currentDialog = null;
                // Restores the most recently hidden dialog; when the stack is empty, no dialog is
                // current.
                if (createdDialogStack.Count > 0)
                {
                    currentDialog = createdDialogStack.Pop();
                    currentDialog.SetHide(false);
                }
            }
        }

        /* internal */

        private void DestroyAllDialog()
        {
            if (currentDialog != null)
            {
                currentDialog.CloseDialogImmediate();
            }

            while (createdDialogStack.Count > 0)
            {
                DialogBase legacyDialog = createdDialogStack.Pop();
                // Stacked dialogs may already be destroyed; Unity's null comparison skips them.
                if (legacyDialog != null)
                {
                    legacyDialog.CloseDialogImmediate();
                }
            }
        }
    }
}
