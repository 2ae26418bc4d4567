/*
 * Requests a table by id for a user. Only the "AssetFiles" table gets an ExPath, built from the
 * build number, so build 120 gives "AssetFiles/120/". Other tables leave ExPath unset.
 */
using System;
using UnityEngine;

namespace Network
{
    public class TableRequestData
    {
        public int UserID;
        public string TableID;
        public string ExPath;

        public TableRequestData( int userID , string tableID )
        {
            UserID = userID;
            TableID = tableID;
        }
    }

    public class TableRequest : NetworkController<TableRequest>
    {
        public static void Request( TableRequestData data )
        {
            AutoloadSingleton<TableRequest>.Instance.RequestM( data );
        }

        protected void RequestM( TableRequestData data )
        {
            // Equals is case-sensitive, so only the exact id "AssetFiles" gets the path.
            if ( data.TableID.Equals("AssetFiles"))
            {
                data.ExPath = "AssetFiles/" + Common.Define.BuildNumber.ToString() + "/";
            }
            string json = LitJson.JsonMapper.ToJson(data);
            
            BeginRequest(data.UserID, Common.Define.TableRequestURL, json, 0f);
        }
    }
}
