/*
 * Sends user-creation and user-name requests to separate URLs from one singleton, and turns the
 * reply into a Data.UserLoginData for an optional callback. Both paths call CleanUp on the user
 * data, serialize it with LitJson and start the base request under that user's id.
 */
using System;
using UnityEngine;
using LitJson;

namespace Network
{
    public class NewUserCreate : NetworkController<NewUserCreate>
    {
        /// <summary>
        /// Shared by both requests, so starting one replaces the callback set for the other.
        /// </summary>
        Action<Data.UserLoginData> OnResultAction;

        public static void Create(Data.UserLoginData data, System.Action<Data.UserLoginData> onResult = null)
        {
            AutoloadSingleton<NewUserCreate>.Instance.OnResultAction = onResult;
            AutoloadSingleton<NewUserCreate>.Instance.CreateM(data.UserData);
        }

        protected void CreateM(Data.UserData data)
        {
            data.CleanUp();

            string json = LitJson.JsonMapper.ToJson(data);

            BeginRequest(data.UserID, Common.Define.NewUserURL, json, 0f);
        }

        public static void SetUserName(Data.UserLoginData data, System.Action<Data.UserLoginData> onResult = null)
        {
            AutoloadSingleton<NewUserCreate>.Instance.OnResultAction = onResult;
            AutoloadSingleton<NewUserCreate>.Instance.SetUserNameM(data.UserData);
        }

        protected void SetUserNameM(Data.UserData data)
        {
            data.CleanUp();

            string json = LitJson.JsonMapper.ToJson(data);

            BeginRequest(data.UserID, Common.Define.SetUserNameURL, json, 0f);
        }

        /// <summary>
        /// The base call raises the base events first. The callback then receives a new
        /// UserLoginData that is passed with the raw result to Data.AwsJsonSerializer.Serialize.
        /// </summary>
        protected override void OnResult(string result)
        {
            base.OnResult(result);

            if (OnResultAction != null)
            {
                Data.UserLoginData obj = new Data.UserLoginData(null, null);
                Data.AwsJsonSerializer.Serialize(result, obj);
                OnResultAction(obj);
            }
        }


    }
}
