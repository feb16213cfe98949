// Stand-in for Rewired.Data.UserDataStore (the Rewired input library is not available here): saving a player's data
// keeps a copy of its map states and bindings in memory for the run.
using System.Collections.Generic;
using System.Linq;

namespace Rewired.Data
{
    public sealed class UserDataStore
    {
        readonly Dictionary<int, (List<(Controller, int, bool)> maps, List<ActionElementMap> bindings)> saved =
            new Dictionary<int, (List<(Controller, int, bool)>, List<ActionElementMap>)>();

        public void SavePlayerData(int playerId)
        {
            Player.ControllerHelper.MapHelper maps = ReInput.PlayerOrThrow(playerId).controllers.maps;
            saved[playerId] = (maps.GetAllMaps().Select(m => (m.controller, m.categoryId, m.enabled)).ToList(), maps.bindings.ToList());
        }
    }
}
