using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Solrarel.Configuration;
using Solrarel.Net.RestApi;
using Newtonsoft.Json;

namespace solrarel
{
    public static class Game
    {
        public static async Task<List<GameDetails>> GetGamesListAsync()
        {
            // The server list is loaded first; an exception from this call propagates, because it
            // happens outside the try below.
            GameDetails[] apiGames = await Solrarel.Net.RestApi.Api.GetGamesAsync(LucioConfig.Profiles.Active.Sources.AllowUnsupportedGames, SolrarelUser.AccessToken, SolrarelUser.Credential);

            List<GameDetails> games = new List<GameDetails>();
            games.AddRange(apiGames);

            try
            {
                string configDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".solrarel");
                string localGamesListPath = Path.Combine(configDirectory, "localgames.json");
                // Creates the ".solrarel" folder under the user profile so the override file can
                // be placed there.
                if (!Directory.Exists(configDirectory))
                {
                    Directory.CreateDirectory(configDirectory);
                }

                // if the localgames.json file exists, load its games and add them to the
                // current list, preferring the local versions over those from the API call.
                if (File.Exists(localGamesListPath))
                {
                    using (FileStream stream = File.Open(localGamesListPath, FileMode.Open))
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            GameDetails[] localGames = JsonConvert.DeserializeObject<Solrarel.Net.RestApi.GameDetails[]>(reader.ReadToEnd());

                            // Server entries with the same Id as a local game are removed, so the
                            // local version replaces them.
                            foreach (GameDetails game in localGames)
                            {
                                // If the game already exists in the game list, remove the previous game
                                GameDetails gameInList = games.Where(x => x.Id == game.Id).FirstOrDefault();
                                if (gameInList != null)
                                {
                                    games.Remove(gameInList);
                                }
                            }

                            // Local games go at the end of the list rather than at the server
                            // entries' old positions.
                            games.AddRange(localGames);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore parse errors
            }

            // An empty result is returned as null, never as an empty list.
            return games.Count > 0 ? games : null;
        }
    }
}
