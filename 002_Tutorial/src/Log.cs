/*
 * Reports Unity log messages other than LogType.Log to a remote HTTP listener as JSON.
 * Constructing a Log fills a static entry with build details and hooks
 * Application.logMessageReceived. HandleLog drops plain logs and anything logged while quitting,
 * and Send posts the rest. Each message is sent once per run, keyed by its text and the first
 * stack line outside System code.
 */
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text;

public class Log {
    /// <summary>
    /// One JSON object is reused for every send, so constructor fields persist and per-send fields
    /// must be overwritten or removed.
    /// </summary>
    private static JObject entry = new JObject();
    private static HashSet<KeyValuePair<string, string>> previousEntries = new HashSet<KeyValuePair<string, string>>();

    public Log() {
        entry["platform"] = EnumUtils.ToString(Application.platform);
        entry["backend"] = "Mono";
        entry["debugBuild"] = Debug.isDebugBuild;
        entry["version"] = Application.version;
        entry["syslang"] = EnumUtils.ToString(Application.systemLanguage);

        if (Global.Root.steamUser?.nickname != null) {
            entry["steamNickname"] = Global.Root.steamUser.nickname;
        }

        Application.logMessageReceived += HandleLog;
    }

    public static void Send(LogType level, string logString, string stackTrace) {
        var sig = new KeyValuePair<string, string>(GetLocation(stackTrace), logString);

        if (previousEntries.Contains(sig)) {
            return;
        }

        previousEntries.Add(sig);

        entry["entry"] = logString;
        entry["stack"] = stackTrace;
        entry["lang"] = Global.Root.settings.twoLetterISOLanguageName;
        entry["realtime"] = Time.realtimeSinceStartup;

        M_Session session = Global.Root?.session;
        if (session != null)
        {
            entry["restoreCount"] = session.restoreCount;
            entry["stage"] = EnumUtils.ToString(session.stage);
            entry["mode"] = EnumUtils.ToString(session.mode);
            entry["room"] = EnumUtils.ToString(session.rooms.current.type);
            entry["time"] = session.stage == SessionStage.Fight ? C_Fight.time : C_Session.time;

            if (session.mode == GameMode.KingOfTheHill) {
                entry["teamID"] = Global.Root.kingOfTheHill.guid;
                entry["enemyID"] = Global.Root.kingOfTheHill.enemy.guid;
            } else {
                // Removing the keys stops values from an earlier King of the Hill send from
                // leaking into this one.
                entry.Remove("teamID");
                entry.Remove("enemyID");
            }
        }
        else
        {
            // -1 marks an entry that has no session.
            entry["restoreCount"] = -1;
            entry.Remove("stage");
            entry.Remove("mode");
            entry.Remove("room");
            entry.Remove("time");
        }

        // SendWebRequest is not awaited; the request runs in the background and its result is
        // never read.
        var handler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(entry.ToString(Newtonsoft.Json.Formatting.None)));
        var url = string.Format("https://listener.logz.io:8071/?token=YOUR_LOGZIO_TOKEN&type={0}", level);
        var req = new UnityWebRequest(url, "POST", null, handler);

        req.SetRequestHeader("User-Agent", "UnityPlayer/" + Application.unityVersion);
        req.SendWebRequest();
    }

    private static string GetLocation(string stackTrace) {
        // Returns the first stack line that lacks "System.", so frames in System code are skipped;
        // an all-System or empty trace yields an empty string, and such messages share one
        // location.
        var lines = stackTrace.Split('\n');

        for (var i = 0; i < lines.Length; i++) {
            if (!lines[i].Contains("System.")) {
                return lines[i];
            }
        }

        return "";
    }

    private static void HandleLog(string logString, string stackTrace, LogType type) {
        if (Global.quitting) {
            return;
        }

        if (type == LogType.Log) {
            return;
        }

        Send(type, logString, stackTrace);
    }
}
