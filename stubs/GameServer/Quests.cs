// Stand-in for the game's server: choosing a stage. It reads the game's quest data
// (Resources/StaticData/QuestData/{area}.txt of the output: a stage's AP cost, its reward gold and
// experience at each difficulty) and notes the chosen stage as the player's stageCache, which the
// battle's calls (Battle.cs) then confirm and clear.
using System;
using System.IO;
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>
        /// Notes the stage (areaID, stageID: the stage's id, counting from 1; difficulty) as the one the
        /// player plays: a stage the area has, at most the one after those cleared in order
        /// (questProgress), with AP enough for its cost. The reply: the note.
        /// </summary>
        [Call]
        string CreateStage(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            string area = Int(req, "areaID").ToString();
            int index = Int(req, "stageID"), diff = Int(req, "difficulty");
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "StaticData", "QuestData", area + ".txt");
            JsonData quests = File.Exists(file) ? JsonMapper.ToObject(File.ReadAllText(file)) : Arr();
            JsonData quest = null;
            foreach (JsonData q in quests) if (q.ContainsKey("id") && Int(q, "id") == index) quest = q;
            if (quest == null) throw new Refused("error_NoStage");
            JsonData progress = user["questProgress"];
            if (index > (progress.ContainsKey(area) ? Int(progress, area) : 0) + 1) return "error_StageLocked";
            int cost = quest.ContainsKey("cost") ? Int(quest, "cost") : 0;
            if (int.Parse((string)user["AP"]) < cost) return "error_NotEnoughAP";
            return Json(NoteStage(user, int.Parse(area), index, diff, cost, AtDifficulty(quest, "rewardGolds", diff), AtDifficulty(quest, "exps", diff)));
        }

        /// <summary>Notes the stage as the one the player plays (stageCache), not yet confirmed.</summary>
        static JsonData NoteStage(JsonData user, int area, int index, int diff, int cost, int gold, int exp)
        {
            JsonData stage = Obj();
            stage["areaID"] = area;
            stage["stageID"] = index;
            stage["difficulty"] = diff;
            stage["cost"] = cost;
            stage["gold"] = gold;
            stage["exp"] = exp;
            stage["confirmed"] = false;
            stage["chest"] = Arr();
            user["stageCache"] = stage;
            return stage;
        }

        static int AtDifficulty(JsonData quest, string key, int diff)
        {
            return quest.ContainsKey(key) && diff < quest[key].Count ? Int(quest[key], diff) : 0;
        }
    }
}
