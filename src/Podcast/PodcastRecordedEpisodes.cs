/*
 * Keeps the set of recorded episode ids for each podcast id, stored as JSON at one path.
 * Initialize must run once before Instance is read. Load fills the map from the file, Add,
 * IsRecorded and Count work in memory, and Save writes the map back over the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using fastJSON;

namespace Podcast
{
    internal class PodcastRecordedEpisodes
    {
        /// <summary>
        /// Throws until Initialize has run.
        /// </summary>
        public static PodcastRecordedEpisodes Instance
        {
            get
            {
                if (instance == null)
                {
                    throw new InvalidOperationException("Is not initialized yet! Call Initialize before you call Instance method!");
                }
                return instance;
            }
        }

        /// <summary>
        /// A second call throws instead of replacing the existing instance and its path.
        /// </summary>
        public static void Initialize(string path)
        {
            if (instance != null)
            {
                throw new InvalidOperationException("Has been initialized once before!");
            }
            instance = new PodcastRecordedEpisodes(path);
        }

        static PodcastRecordedEpisodes instance;

        string path;

        /// <summary>
        /// Maps a podcast id to the ids of its recorded episodes; the HashSet holds each episode
        /// once.
        /// </summary>
        Dictionary<int, HashSet<int>> recordedEpisodes = new Dictionary<int, HashSet<int>>();

        PodcastRecordedEpisodes(string path)
        {
            this.path = path;

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
        }

        /// <summary>
        /// Expects a JSON array of pairs, each a one-element array holding the podcast id plus an
        /// array of episode id strings. Entries are added to what the map already holds. Any
        /// exception, such as a missing file, bad data or a podcast id already present, ends Load
        /// silently and keeps the earlier entries.
        /// </summary>
        public void Load()
        {
            try
            {
                var file = new FileInfo(path);

                using (var reader = file.OpenText())
                {
                    var result = JSON.Instance.Parse(reader.ReadToEnd());

                    if (result is System.Collections.ArrayList)
                    {
                        (result as System.Collections.ArrayList).Cast<System.Collections.ArrayList>().ToList().ForEach((item) =>
                            recordedEpisodes.Add(int.Parse((item[0] as System.Collections.ArrayList)[0].ToString()),
                                                  new HashSet<int>((item[1] as System.Collections.ArrayList).Cast<string>().Select((episodeId) => int.Parse(episodeId)))));
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Returns 0 when the podcast has no record. Otherwise a search result counts 1 only if its
        /// EssentialEpisode is recorded. With {4, 9} recorded, a normal podcast gives 2, and a
        /// search result whose essential episode is 9 gives 1.
        /// </summary>
        public int Count(PodcastItem podcast)
        {
            return recordedEpisodes.Where(record => record.Key == podcast.Id).Select(record => podcast.IsSearchResult ?
                (record.Value.Contains(podcast.EssentialEpisode.Id) ? 1 : 0) :
                record.Value.Count).FirstOrDefault();
        }

        public bool IsRecorded(PodcastEpisodeItem episode)
        {
            return recordedEpisodes.ContainsKey(episode.PodcastId) && recordedEpisodes[episode.PodcastId].Contains(episode.Id);
        }

        public void Add(PodcastEpisodeItem episode)
        {
            if (recordedEpisodes.ContainsKey(episode.PodcastId))
            {
                recordedEpisodes[episode.PodcastId].Add(episode.Id);
            }
            else
            {
                recordedEpisodes[episode.PodcastId] = new HashSet<int>(new[] { episode.Id });
            }
        }

        /// <summary>
        /// CreateText overwrites the file; each record is written as [[podcastId],[episodeIds]],
        /// the shape Load reads.
        /// </summary>
        public void Save()
        {
            var file = new FileInfo(path);

            using (var writer = file.CreateText())
            {
                var records = recordedEpisodes.Select(record => new[]
                    {
                        new[]{record.Key},
                        record.Value.ToArray()
                    }).ToArray();

                writer.Write(JSON.Instance.ToJSON(records, false));
            }
        }
    }
}
