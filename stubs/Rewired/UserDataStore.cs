// Stand-in for Rewired.Data.UserDataStore (the Rewired input library is not available here): as Rewired's PlayerPrefs
// store, saving a player's data writes its bindings to PlayerPrefs, and Rewired loads them back for each player when it
// starts (ReInput on Host.Reset), in place of the player's default bindings.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Rewired.Data
{
    public sealed class UserDataStore
    {
        public void SavePlayerData(int playerId)
        {
            List<ActionElementMap> bindings = ReInput.PlayerOrThrow(playerId).controllers.maps.bindings;
            string[][] saved = bindings.Select(b => new[] { b.controllerType.ToString(), b.actionId.ToString(), b.elementIdentifierName, b.negative.ToString() }).ToArray();
            PlayerPrefs.SetString(Key(playerId), JsonSerializer.Serialize(saved));
        }

        internal void LoadAll()
        {
            for (int playerId = 0; playerId < ReInput.players.playerCount; playerId++)
            {
                string json = PlayerPrefs.GetString(Key(playerId), null);
                if (string.IsNullOrEmpty(json)) continue;
                List<ActionElementMap> bindings = ReInput.PlayerOrThrow(playerId).controllers.maps.bindings;
                bindings.Clear();
                foreach (string[] b in JsonSerializer.Deserialize<string[][]>(json))
                {
                    int actionId = int.Parse(b[1]);
                    ReInput.mapping.Action(actionId);
                    bindings.Add(new ActionElementMap(System.Enum.Parse<ControllerType>(b[0]), actionId, b[2], bool.Parse(b[3])));
                }
            }
        }

        static string Key(int playerId) => "Rewired.UserData.Player" + playerId + ".Bindings";
    }
}
