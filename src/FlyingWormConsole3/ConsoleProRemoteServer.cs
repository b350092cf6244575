/*
 * Logs at Awake that the remote console server is off in this build. The port and NAT punch fields
 * are never read here.
 */
using UnityEngine;

namespace FlyingWormConsole3
{
    public class ConsoleProRemoteServer : MonoBehaviour
    {
        public int port = 51000; // Listening TCP port

        public bool useNATPunch;

        public void Awake()
        {
            Debug.Log("Console Pro Remote Server is disabled in release mode, please use a " +
                      "Development build or define DEBUG to use it");
        }
    }
}
