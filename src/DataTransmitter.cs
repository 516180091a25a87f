/*
 * Posts form fields to a fixed URL on a coroutine owned by the given MonoBehaviour and hands the
 * parsed reply to a callback. UploadMessage only starts the coroutine. UploadMessageRoutine waits
 * for the request, then calls finishedAction with null on a network or HTTP error or when the body
 * can't be deserialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class DataTransmissionResponse
{
    public int code;
}

public class DataTransmitter
{
    static string url = "https://game.example/scripts/gameData.php";

    public static void UploadMessage(Dictionary<string, string> fields, MonoBehaviour responsibleObject, Action<DataTransmissionResponse> finishedAction)
    {
        responsibleObject.StartCoroutine(UploadMessageRoutine(fields, finishedAction));
    }

    static IEnumerator<UnityWebRequestAsyncOperation> UploadMessageRoutine(Dictionary<string, string> fields, Action<DataTransmissionResponse> finishedAction)
    {
        var request = UnityWebRequest.Post(url, fields);
        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            finishedAction(null);
        }
        else
        {
            Debug.Log(request.GetResponseHeaders());
            var testString = Encoding.UTF8.GetString(request.downloadHandler.data);
            // Drops the first and last character and turns each backslash-quote into a plain
            // quote, so a quoted, escaped body like "{\"code\":1}" becomes {"code":1}.
            testString = testString.Substring(1, testString.Length-2).Replace("\\\"", "\"");

            DataTransmissionResponse result = null;
            try
            {
                result = JsonConvert.DeserializeObject<DataTransmissionResponse>(testString);
            }
            catch (JsonException)
            {
                Debug.Log("Unable to deserialize json response: " + testString);
            }
            finishedAction(result);
        }
    }
}
