// Native host stand-in: the host's part in the podcasts. Its podcast settings (IPodcastConfig), its
// post-processing (IPostProcessing: downloads the queued episodes one after the other into the podcast folder
// and moves each episode's item state along: waiting, running, recorded, failed or removed) and the start
// and stop of the podcasts component (Podcast.PodcastTormeraComponent), whose tab opens its first view on the
// main thread at start. Under mono the component cannot load its WPF types; the host logs which one stopped
// it and goes on.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using BelsaTra.Utils;
using ManagedInterfaces;
using PostProcessing;
using SolneTor;

namespace IxroVexHost
{
    public class HostPodcastConfig : IPodcastConfig
    {
        private readonly HostSettings settings;

        public HostPodcastConfig(HostSettings settings)
        {
            this.settings = settings;
        }

        public string PodcastFolder
        {
            get { return settings.GetPath("PodcastFolder"); }
        }

        public bool IsSecondaryLanguageActive
        {
            get { return settings["PodcastSecondaryLanguageActive"] == "true"; }
        }

        public string PrimaryLanguage
        {
            get { return settings["PodcastPrimaryLanguage"]; }
        }

        public string SecondaryLanguage
        {
            get { return settings["PodcastSecondaryLanguage"]; }
        }
    }

    public class HostPostProcessing : IPostProcessing
    {
        private class Job
        {
            public IPodcastItem Podcast;
            public IEpisodeItem Episode;
            public string File;
            public WebClient Client;
        }

        private readonly IPodcastConfig config;
        // queued and running downloads, and stopped or failed ones kept for ContinueProcess
        private readonly List<Job> jobs = new List<Job>();
        private Job running;

        public HostPostProcessing(IPodcastConfig config)
        {
            this.config = config;
        }

        public void AddPodcastItem(IPodcastItem podcast, IEpisodeItem episode)
        {
            lock (jobs)
            {
                if (jobs.Any(job => job.Episode.ItemState == episode.ItemState))
                {
                    return;
                }
                string folder = Path.Combine(config.PodcastFolder, podcast.Id.ToString());
                jobs.Add(new Job { Podcast = podcast, Episode = episode, File = Path.Combine(folder, episode.Id + Path.GetExtension(new Uri(episode.Url).AbsolutePath)) });
                episode.ItemState.ActionRequested += OnActionRequested;
                episode.ItemState.ActivityState = ManagedItemState.ActivityStateType.Waiting;
                StartNext();
            }
        }

        private void StartNext()
        {
            running = running ?? jobs.FirstOrDefault(job => job.Episode.ItemState.ActivityState == ManagedItemState.ActivityStateType.Waiting);
            if (running == null || running.Client != null)
            {
                return;
            }
            Job current = running;
            Directory.CreateDirectory(Path.GetDirectoryName(current.File));
            current.Client = new WebClient();
            current.Client.DownloadFileCompleted += (sender, e) => Completed(current, e);
            current.Episode.ItemState.ActivityState = ManagedItemState.ActivityStateType.Running;
            current.Client.DownloadFileAsync(new Uri(current.Episode.Url), current.File);
        }

        private void Completed(Job job, AsyncCompletedEventArgs e)
        {
            lock (jobs)
            {
                running = null;
                job.Client = null;
                ManagedItemState state = job.Episode.ItemState;
                bool done = e.Error == null && !e.Cancelled;
                if (!done)
                {
                    File.Delete(job.File);
                }
                if (done || !jobs.Contains(job))
                {
                    jobs.Remove(job);
                    state.ActionRequested -= OnActionRequested;
                    if (done)
                    {
                        state.ProcessingState = ProcessingStateType.recordedAndPrepared;
                    }
                    state.ActivityState = ManagedItemState.ActivityStateType.Idle;
                }
                else
                {
                    state.ActivityState = ManagedItemState.ActivityStateType.Failed;
                }
                Logger.Instance().WriteLog(done ? LogLevels.logINFO : LogLevels.logWARNING, string.Format("Host: podcast {0} episode {1} {2}",
                    job.Podcast.Name, job.Episode.Url, done ? "downloaded to " + job.File : e.Cancelled ? "download stopped" : "download failed: " + e.Error.Message));
                StartNext();
            }
        }

        // ContinueProcess retries a stopped or failed episode, CancelDownload stops it, Remove drops it from the queue.
        private void OnActionRequested(ManagedItemState state, ManagedItemState.Action action)
        {
            lock (jobs)
            {
                Job job = jobs.FirstOrDefault(j => j.Episode.ItemState == state);
                if (job == null || action == ManagedItemState.Action.ContinueProcess)
                {
                    if (job != null && state.IsFailed)
                    {
                        state.ActivityState = ManagedItemState.ActivityStateType.Waiting;
                        StartNext();
                    }
                    return;
                }
                if (action == ManagedItemState.Action.Remove)
                {
                    jobs.Remove(job);
                }
                if (job == running)
                {
                    job.Client.CancelAsync();
                }
                else if (action == ManagedItemState.Action.Remove)
                {
                    state.ActionRequested -= OnActionRequested;
                    state.ActivityState = ManagedItemState.ActivityStateType.Idle;
                }
                else if (action == ManagedItemState.Action.CancelDownload)
                {
                    state.ActivityState = ManagedItemState.ActivityStateType.Failed;
                }
            }
        }
    }

    public class HostPodcasts
    {
        private readonly HostInterfaces interfaces;
        private ITormeraComponent component;

        public HostPodcasts(HostInterfaces interfaces)
        {
            this.interfaces = interfaces;
        }

        public void Start()
        {
            Directory.CreateDirectory(interfaces.Config.getPodcastConfig().PodcastFolder);
            try
            {
                component = new Podcast.PodcastTormeraComponent();
                component.initializeComponent(interfaces.Settings);
                component.initializeBussinessLogic(interfaces, false);
                // the podcast tab opens its first view (home, recent, favourites, pins, recorded episodes)
                ((Podcast.PodcastTormeraComponent)component).getBusinessLogic().InitializeRootView();
                Logger.Instance().WriteLog(LogLevels.logINFO, "Host: podcasts component started");
            }
            catch (Exception e) when (e.GetBaseException() is TypeLoadException)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "Host: podcasts component not started, a type it needs does not load (WPF): " + e.GetBaseException().Message);
            }
        }

        public void Stop()
        {
            if (component != null)
            {
                component.uninitializeComponent();
            }
        }
    }
}
