/*
 * Keeps a static registry that maps each CommandType to a multicast delegate of handlers. Handlers
 * are added and removed by type, and ExecuteCommand invokes all of them. The clearWatchCount
 * command also runs its built-in scene action, and any other command that has no handlers is
 * logged.
 */
using System;
using System.Collections.Generic;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo
{
    public static class CommandExecuter
    {
        private static Dictionary<CommandType, Action<SceneCommandParameterModel>> commandOverride
            = new Dictionary<CommandType, Action<SceneCommandParameterModel>>();

        public static void AddCommand(CommandType cmdType, Action<SceneCommandParameterModel> callback)
        {
            // The key is seeded with null so that the += below can combine several handlers for
            // one command.
            if (!commandOverride.ContainsKey(cmdType))
            {
                commandOverride[cmdType] = null;
            }
            commandOverride[cmdType] += callback;
        }

        public static void RemoveCommand(CommandType cmdType, Action<SceneCommandParameterModel> callback)
        {
            if (commandOverride.ContainsKey(cmdType))
            {
                // Removes one matching handler. The key stays even when its delegate becomes null,
                // which is why ExecuteCommand checks for null.
                commandOverride[cmdType] -= callback;
            }
        }

        public static void ExecuteCommand(CommandType cmdType, SceneCommandParameterModel param = null)
        {
            Debug.LogFormat("CommandExecuter.ExecuteCommand type={0} param={1}", cmdType, param == null ? string.Empty : param.ToString(cmdType));

            var touched = false;
            if (commandOverride.ContainsKey(cmdType) && commandOverride[cmdType] != null)
            {
                // If a handler throws, the exception propagates and the default action below does
                // not run.
                commandOverride[cmdType](param);
                touched = true;
            }

            // app default excecution
            if (cmdType == CommandType.clearWatchCount)
            {
                DataContainer.instance.sceneDataManager.ClearAllSceneWatchCount();
            }
            else if (!touched)
            {
                Debug.LogFormat("CommandExecuter.ExecuteCommand() this command is not assigned, type={0}", cmdType);
            }
        }
    }
}
