/*
 * Keeps a static list of every controller that has started a request and can end all of them
 * except one. Entries are added by BeginRequest and stay in the list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Network{
    public class NetworkManager {
        static List<INetworkController> controllers_ = new List<INetworkController>();
        static readonly System.Type[] ignoreTypes = new System.Type[] {
            typeof(LoginController)
        };

        public static void AddController(INetworkController c){
            controllers_.Add(c);
        }

        /// <summary>
        /// Ends every listed controller except the given one and any whose exact runtime type is
        /// LoginController; subclasses of LoginController are not excluded.
        /// </summary>
        public static void EndCurrent(INetworkController except){
            foreach( INetworkController c in controllers_ ){
                bool ignore = false;
                foreach( System.Type ignoreType in ignoreTypes){
                    if(c.GetType() == ignoreType){
                        ignore = true;
                    }
                }

                if(c != except && !ignore){
                    c.End();
                }
            }
        }
    }
}
