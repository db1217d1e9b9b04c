/*
 * Shows one local SQLite table at a time: each button runs a SELECT * on a fixed table name
 * through the shared SQLiteReadWrite database and prints the rows as DataTable text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Adapt.Utils
{
    public class SQLTable : MonoBehaviour
    {
        public Text tableText;
        public Button refreshEventsButton;

        public Button textDisplayedButton;
        public Button choicesDisplayedButton;
        public Button choicesMadeButton;
        public Button sessionChangeButton;
        public Button modeChangeButton;

        public Button panToButton;

        private void Start()
        {
            refreshEventsButton.onClick.AddListener(() => RefreshTable("events"));

            textDisplayedButton.onClick.AddListener(() => RefreshTable("textdisplayed"));
            choicesDisplayedButton.onClick.AddListener(() => RefreshTable("choicedisplayed"));
            choicesMadeButton.onClick.AddListener(() => RefreshTable("choicemade"));
            sessionChangeButton.onClick.AddListener(() => RefreshTable("sessionchange"));
            modeChangeButton.onClick.AddListener(() => RefreshTable("modechange"));
            panToButton.onClick.AddListener(() => RefreshTable("exploremodepanto"));
        }

        private void RefreshTable(string tablename)
        {
            // The name goes into the SQL as is, so it must name an existing table; only the names
            // wired in Start are passed. SQLiteReadWrite.Setup must have run first, or SqlDB is
            // still null.
            string query = "SELECT * FROM " + tablename + ";";
            DataTable table = SQLiteReadWrite.SqlDB.ExecuteQuery(query);
            tableText.text = table.ToString();
        }
    }
} //namespace Adapt.Utils END
