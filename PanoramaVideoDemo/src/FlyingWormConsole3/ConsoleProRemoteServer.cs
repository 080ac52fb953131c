/*
 * Keeps the remote console component's inspector fields, but on Awake it only logs that the server
 * is disabled.
 */
using UnityEngine;

namespace FlyingWormConsole3
{
	public class ConsoleProRemoteServer : MonoBehaviour
	{
		public int port = 51000;
		public bool useNATPunch = false;

		public void Awake()
		{
			Debug.Log("Console Pro Remote Server is disabled in release mode, please use a Development build or define DEBUG to use it");
		}
	}
}
