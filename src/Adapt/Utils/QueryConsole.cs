/*
 * Wires two buttons to the shared AssessmentEngine instance: one prints the current player's
 * competency into a text field, the other starts a sync and reports its result in that same field.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Adapt.Utils
{
    public class QueryConsole : MonoBehaviour
    {
        public Button queryButton;
        public Button syncButton;
        public Text consoleText;

        private void Start()
        {
            queryButton.onClick.AddListener(Query);
            syncButton.onClick.AddListener(Sync);
        }

        private void Query()
        {
            AssessmentEngine instance = AssessmentEngine.instance;

            PlayerCompetency comp = instance.Query(instance.PlayerId);
            consoleText.text = comp.ToString();
        }

        private void Sync()
        {
            consoleText.text = "attempting sync..";
            // The "attempting sync.." text stays until the engine calls this callback, which
            // replaces it with the outcome; on failure it shows the last-synced value that the
            // engine passes in.
            AssessmentEngine.instance.Sync((bool syncSuccess, string lastSynced) =>
            {
                if (syncSuccess)
                {
                    consoleText.text = "Success";
                }
                else
                {
                    consoleText.text = "Failed (last synced: " + lastSynced + ")";
                }
            });
        }
    }
}
