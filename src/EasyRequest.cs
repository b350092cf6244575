/*
 * Coroutine helpers for web calls. Each must be run through a MonoBehaviour's StartCoroutine and
 * reports back through optional callbacks instead of a return value. Post targets a versioned
 * backend action taken from NetworkModel, PostHttp sends to a full URL given by the caller, and
 * GetImage fetches from the image host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


class EasyRequest {
    public static IEnumerator Post (string action, WWWForm formData, Action<Dictionary<string,object>> onDone = null, Action<UnityWebRequest> onError = null) {
        string url = NetworkModel.Instance.getEndpoint(action);
        using (var req = UnityWebRequest.Post(url, formData)) {

        yield return req.SendWebRequest();

        // Only transport failures reach onError. Any reply that arrives, whatever its status, is
        // parsed below.
        if (req.isNetworkError) {
            Debug.Log ("Got Error: " + req.error);
            if (onError != null) {
                onError(req);
            }
        } else {
            // A reply that is not a JSON object yields null here, and that null is still handed
            // on. AppModel receives the data before onDone runs.
            var data = (MiniJSON.Json.Deserialize (req.downloadHandler.text) as Dictionary<string, object>);
            AppModel.Instance.loadFromJson(data);

            if (onDone != null) {
                onDone(data);
            }
        }
        }
    }

    public static IEnumerator PostHttp (string action, WWWForm formData, Action<UnityWebRequest> onDone = null, Action<UnityWebRequest> onError = null) {
        using (var req = UnityWebRequest.Post(action, formData)) {

        yield return req.SendWebRequest();

        if (req.isNetworkError) {
            Debug.Log ("Got Error: " + req.error);
            if (onError != null) {
                onError(req);
            }
        } else if (onDone != null) {
            onDone(req);
        }
        }
    }

    /// <summary>
    /// Passes name to both callbacks so that one handler can tell which image finished.
    /// </summary>
    public static IEnumerator GetImage (string name, Action<WWW,string> onDone = null , Action<string, string> onError = null) {
        string url = NetworkModel.Instance.getImgEndpoint(name);
        var req = new WWW(url);
        yield return req;
        if (req.error != null) {
            Debug.Log ("Got Error: " + req.error);
            if (onError != null) {
                onError(req.error, name);
            }
        } else if (onDone != null) { 
            onDone(req, name);
        }
    }
}
