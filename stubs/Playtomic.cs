// Stand-in for the Playtomic leaderboard server: a game's server, not rebuilt. Its tables live in
// this process; Save keeps a copy of the score, List hands back copies of a table's scores.
// With no network the calls fail as they would against the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PDictionary : Dictionary<string, object>
{
    public PDictionary()
    {
    }

    public PDictionary(IDictionary<string, object> values) : base(values)
    {
    }
}

public class PResponse
{
    public bool success;
}

public class PlayerScore
{
    public string playername;
    public string playerid;
    public long points;
    public string table;
    public PDictionary fields = new PDictionary();
    public bool allowduplicates;

    internal PlayerScore Copy()
    {
        PlayerScore copy = (PlayerScore)MemberwiseClone();
        copy.fields = new PDictionary(fields);
        return copy;
    }
}

public class PLeaderboardOptions
{
    public string table;
    public string playerid;
}

public static class Playtomic
{
    public static class Leaderboards
    {
        static readonly Dictionary<string, List<PlayerScore>> tables = new Dictionary<string, List<PlayerScore>>();

        static bool Reachable
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }

        public static void Save(PlayerScore score, Action<PResponse> callback)
        {
            if (Reachable)
            {
                List<PlayerScore> table;
                if (!tables.TryGetValue(score.table, out table))
                {
                    tables[score.table] = table = new List<PlayerScore>();
                }
                if (!score.allowduplicates)
                {
                    table.RemoveAll(item => item.playerid == score.playerid);
                }
                table.Add(score.Copy());
            }
            callback(new PResponse { success = Reachable });
        }

        public static void List(PLeaderboardOptions options, Action<List<PlayerScore>, int, PResponse> callback)
        {
            List<PlayerScore> table;
            List<PlayerScore> scores = new List<PlayerScore>();
            if (Reachable && tables.TryGetValue(options.table, out table))
            {
                // Scores come back in the order they were saved and all at once, unlike the
                // Playtomic server, which ranks a table's scores by points and hands them back a
                // page at a time.
                scores = table.Where(item => string.IsNullOrEmpty(options.playerid) || item.playerid == options.playerid)
                    .Select(item => item.Copy()).ToList();
            }
            callback(scores, scores.Count, new PResponse { success = Reachable });
        }
    }
}
