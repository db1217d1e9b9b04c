using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Adapt.Events;

namespace Adapt.Utils
{
    public class WWWRequest : MonoBehaviour
    {
        //a static reference to this WWWRequest for other classes to call methods on
        [HideInInspector] public static WWWRequest instance;

        /// <summary>
        /// The first instance wins. Later copies destroy only this component, not their GameObject,
        /// and the survivor persists across scene loads.
        /// </summary>
        private void Start()
        {
            if(instance != null)
            {
                Destroy(this);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        [System.Serializable]
        public class PlayerDecision
        {
            public int playerId;
            public string nodeId;
            public int optionTakenIndex;
        }

        [System.Serializable]
        public class ServerResponse
        {
            public int communicationScore;
            public int communicationChange;
            public int cultureAwarenessScore;
            public int cultureAwarenessChange;
            public int genderAwarenessScore;
            public int genderAwarenessChange;
        }


        /// <summary>
        /// Returns immediately after starting the request; WaitForResponse handles the reply.
        /// </summary>
        public void SubmitPlayerDecision(DemoController.StoryNode node, int optionTakenIndex)
        {
            //submit a post request to the server, a coroutine will be fired coming from the server's response
            string url = "http://127.0.0.1:5000/submitPlayerDecision";

            //create a UTF8 encoding from the message
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

            //adding the JSON headers
            Dictionary<string, string> postHeader = new Dictionary<string, string>();
            postHeader.Add("Content-Type", "application/json");

            //convert the body to a JSON representation
            PlayerDecision playerDecision = new PlayerDecision();
            playerDecision.playerId = 0;
            playerDecision.nodeId = node.id;
            playerDecision.optionTakenIndex = optionTakenIndex;
            // JsonUtility writes the public fields of the [Serializable] class, e.g.
            // {"playerId":0,"nodeId":"Greeting","optionTakenIndex":2}.
            string bodyJson = JsonUtility.ToJson(playerDecision);

            // Supplying a body makes WWW send a POST.
            WWW www = new WWW(url, encoding.GetBytes(bodyJson), postHeader);
            StartCoroutine(WaitForResponse(www));
        }

        IEnumerator WaitForResponse(WWW www)
        {
            // Yielding the WWW suspends the coroutine until the request completes or fails.
            yield return www;

            // error is null on success, and only then is the body parsed.
            if (www.error == null)
            {
                print(www.text);
                ServerResponse serverResponse = JsonUtility.FromJson<ServerResponse>(www.text);
                if (serverResponse == null)
                {
                    Debug.LogError("there was a problem when parsing server response!");
                    yield break;
                }

            }
            else
            {
                Debug.Log("WWWRequest ERROR: " + www.error);
            }
        }
    }
} //namespace Adapt.Utils END
