// Stand-in for the game's server: the calls of a battle. The stage being played is the player's
// stageCache (area, stage, difficulty, AP cost, reward gold and experience), noted when the player
// chose it; it is confirmed (its AP paid) when the battle starts and cleared with the result.
using LitJson;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>
        /// The battle starts: the stage's AP cost is paid, once (a battle going on again after an
        /// interruption pays nothing); no stage or too little AP refuses. The reply: the AP left.
        /// </summary>
        [Call]
        string ConfirmCreateStage(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            JsonData stage = Stage(user);
            if ((bool)stage["confirmed"]) return (string)user["AP"];
            int ap = int.Parse((string)user["AP"]);
            int cost = Int(stage, "cost");
            if (ap < cost) throw new Refused("error_NotEnoughAP");
            user["AP"] = (ap - cost).ToString();
            stage["confirmed"] = true;
            return (string)user["AP"];
        }

        /// <summary>
        /// The battle's result for the started stage: the skills left (skillLog) are the player's; a
        /// clear marks the stage's difficulty passed (questComplete[area][stage] a bit a difficulty,
        /// [area][0] the count of those bits; the area's stages cleared in order, its questProgress,
        /// reach it) and gives its gold, and its experience to each
        /// unit the player brought (a guild arena fight: GvGCommit). The stage is then over. The reply:
        /// the gold and experience given.
        /// </summary>
        [Call]
        string CommitBattleResult(JsonData req)
        {
            JsonData user = User(Str(req, "UID"));
            JsonData stage = Stage(user);
            if (!(bool)stage["confirmed"]) throw new Refused("error_NoStage");
            if (req.ContainsKey("skillLog")) user["skills"] = JsonMapper.ToObject((string)req["skillLog"]);
            if (user.ContainsKey("gvgBattle")) return GvGCommit(user, req);
            JsonData reply = Obj();
            reply["gold"] = 0;
            reply["exp"] = 0;
            if (Str(req, "result") == "true")
            {
                JsonData passed = user["questComplete"];
                string area = Int(stage, "areaID").ToString();
                int index = Int(stage, "stageID");
                if (!passed.ContainsKey(area)) passed[area] = Arr();
                while (passed[area].Count <= index) passed[area].Add(0);
                passed[area][index] = Int(passed[area], index) | (1 << Int(stage, "difficulty"));
                int levels = 0;
                for (int s = 1; s < passed[area].Count; s++)
                    for (int bits = Int(passed[area], s); bits != 0; bits &= bits - 1) levels++;
                passed[area][0] = levels;
                JsonData progress = user["questProgress"];
                if (!progress.ContainsKey(area) || Int(progress, area) < index) progress[area] = index;
                user["gold"] = Int(user, "gold") + Int(stage, "gold");
                foreach (JsonData hp in req["hpList"])
                    foreach (JsonData unit in user["units"])
                        if (Int(unit, "id") == Int(hp, "unitID")) unit["exp"] = Int(unit, "exp") + Int(stage, "exp");
                reply["gold"] = Int(stage, "gold");
                reply["exp"] = Int(stage, "exp");
            }
            ((System.Collections.IDictionary)user).Remove("stageCache");
            return reply.ToJson();
        }

        JsonData Stage(JsonData user)
        {
            if (!user.ContainsKey("stageCache") || user["stageCache"] == null) throw new Refused("error_NoStage");
            return user["stageCache"];
        }

        static int Int(JsonData array, int i)
        {
            JsonData v = array[i];
            return v.IsInt ? (int)v : (int)(long)v;
        }
    }
}
