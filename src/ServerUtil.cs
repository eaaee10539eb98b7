using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;

/// <summary>
/// Calls to the game server. Each call is a POST of its parameters as JSON to the server address
/// of the settings followed by the call's name; the server answers with a ClientMsgObject whose
/// msg is the result and whose act tells success.
/// </summary>
public class ServerUtil {
	/// <summary>
	/// Runs one call as a coroutine and fills SRO once it has the reply. A server that can't be
	/// reached gives IsFailed and IsDisconnect with the result "errorConnectFail".
	/// </summary>
	public static IEnumerator RESTCall(string method, Dictionary<string, object> param, ServerResponseObject SRO) {
		string url = SystemConfig.instance.global["game_server_url"] + method;
		byte[] body = Encoding.UTF8.GetBytes(JsonMapper.ToJson(param != null ? param : new Dictionary<string, object>()));
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");
		WWW www = new WWW(url, body, headers);
		yield return www;

		if (www.error != null && string.IsNullOrEmpty(www.text)) {
			Debug.LogWarning("RESTCall " + method + " failed: " + www.error);
			SRO.IsFailed = true;
			SRO.IsDisconnect = true;
			SRO.Result = "errorConnectFail";
			yield break;
		}
		ClientMsgObject reply = null;
		try {
			reply = JsonMapper.ToObject<ClientMsgObject>(www.text);
		}
		catch (JsonException) {
			reply = null;
		}
		if (reply == null) {
			SRO.IsFailed = true;
			SRO.Result = www.text;
			yield break;
		}
		SRO.IsDisconnect = false;
		SRO.IsFailed = !reply.IsSuccess;
		SRO.Result = reply.msg != null ? reply.msg : string.Empty;
	}

	/// <summary>
	/// Logged in: the player's data has come from the server.
	/// </summary>
	public static bool IsLogin() {
		return ClientData.instance.UserData != null && !string.IsNullOrEmpty(ClientData.instance.UserData.UID);
	}
}
