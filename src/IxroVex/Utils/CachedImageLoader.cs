/*
 * Loads bitmaps by local path through two caches: weak references held in memory, and image files
 * on disk that count as fresh for 24 hours after their creation time, with a download from the
 * source URI as the fallback. TryLoad answers from memory when it can; otherwise it returns null,
 * starts a background worker and records the caller's callback, so repeated requests for one path
 * share one result. DoWork fills both caches on the worker thread, and RunWorkerCompleted hands
 * the image to each pending callback. Both dictionaries are guarded by locking cachedImages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media.Imaging;

namespace IxroVex.Utils
{
	internal class CachedImageLoader
	{
		public delegate void ImageLoadingCompletedEventHandler(BitmapImage image);
		
		public static BitmapImage TryLoad(string imagePath, string sourceUri, ImageLoadingCompletedEventHandler completed)
		{
			if (string.IsNullOrEmpty(imagePath))
				throw new ArgumentNullException("imagePath");

			lock (cachedImages)
			{
				// An entry whose bitmap has been collected is dropped, so the load starts again.
				if (cachedImages.ContainsKey(imagePath))
				{
					if (cachedImages[imagePath].Target != null)
					{
						return cachedImages[imagePath].Target as BitmapImage;
					}
					else
					{
						cachedImages.Remove(imagePath);	
					}
				}
				// A load for this path is already running: the callback joins it unless it is
				// already in the list, and no second worker starts. For example, two requests for
				// one path both receive the single result.
				if (pendingImages.ContainsKey(imagePath))
				{
					if (completed != null)
					{
						if (pendingImages[imagePath] == null || !pendingImages[imagePath].GetInvocationList().Any(item => completed.Equals(item)))
						{
							pendingImages[imagePath] += completed;
						}
					}
					return null;
				}
				// With no source URI, no pending entry is made, so no callback is invoked for this
				// load.
				if (!string.IsNullOrEmpty(sourceUri))
				{
					pendingImages[imagePath] = completed;
				}
			}

			global::Utils.TormeraThreadPools.EnsureEnoughWorkerThreads();
			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += new DoWorkEventHandler(DoWork);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
			bw.RunWorkerAsync(new Job(imagePath, sourceUri));
			return null;
		}

		private static void Cache(string imagePath, BitmapImage bitmapImage)
		{
			lock (cachedImages)
			{
				cachedImages[imagePath] = new WeakReference(bitmapImage);
			}
		}

		private static void DoWork(object sender, DoWorkEventArgs e)
		{
			Job job = e.Argument as Job;
			lock (cachedImages)
			{
				// Dead weak references are pruned on each load, not only on lookup.
				cachedImages.Where(item => item.Value.Target == null).ToList().ForEach(item =>
					{
						cachedImages.Remove(item.Key);
					});
			}
			
			try
			{
				if (File.Exists(job.ImagePath))
				{
					if ((DateTime.Now - File.GetCreationTime(job.ImagePath)).TotalHours < 24)
					{
						job.Image = BelsaTra.Utils.ImageUtils.GetImageFromFile(job.ImagePath, BitmapCreateOptions.IgnoreColorProfile);
						if (job.Image != null)
						{
							Cache(job.ImagePath, job.Image);
							return;
						}
					}
				}

				using (WebClient webClient = new WebClient())
				{
					byte[] imageData = webClient.DownloadData(new Uri(job.SourceUri));

					if (imageData != null)
					{
						job.Image = BelsaTra.Utils.ImageUtils.GetImageFromStream(new MemoryStream(imageData), BitmapCreateOptions.IgnoreColorProfile);
						// A null image is cached as a dead reference, which the next lookup
						// discards.
						Cache(job.ImagePath, job.Image);
						if (job.Image != null)
						{
							if (!Directory.Exists(Path.GetDirectoryName(job.ImagePath)))
							{
								Directory.CreateDirectory(Path.GetDirectoryName(job.ImagePath));
							}
							using (FileStream fileStream = File.Create(Path.GetFullPath(job.ImagePath)))
							{
								fileStream.Write(imageData, 0, imageData.Length);
							}
							// The creation time is reset because overwriting an existing file
							// keeps its old one, and that time is what the 24-hour check reads.
							File.SetCreationTime(job.ImagePath, DateTime.Now);
						}
					}
				}
			}
			catch (Exception)
			{
				// Exceptions are usual here, because usually images are loaded from remote service...
			}
			finally
			{
				// Setting the result in finally passes the job on even when loading failed, so
				// waiting callbacks get a null image rather than never being called.
				e.Result = job;
			}
		}

		private static void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				if ((e.Result != null) && (e.Result is Job))
				{
					Job job = e.Result as Job;
					Delegate[] completedHanders = null;
					lock (cachedImages)
					{
						ImageLoadingCompletedEventHandler pending;
						if (pendingImages.TryGetValue(job.ImagePath, out pending) && pending != null)
						{
							// Handlers are copied and the entry is removed under the lock, then
							// invoked outside it; a request arriving after the removal starts a
							// fresh load.
							completedHanders = pending.GetInvocationList();
						}
						pendingImages.Remove(job.ImagePath);
					}
					if (completedHanders != null)
					{
						foreach (var handler in completedHanders)
						{
							var method = handler as ImageLoadingCompletedEventHandler;
							if (method != null)
							{
								method(job.Image);
							}
						}
					}
				}
			}
		}

		#region privates
		private class Job
		{
			public Job(string path, string uri)
			{
				this.ImagePath = path;
				this.SourceUri = uri;
				this.Image = null;
			}

			public string ImagePath { get; private set; }
			public string SourceUri { get; private set; }
			public BitmapImage Image { get; set; }
		}

		private static Dictionary<string, WeakReference> cachedImages = new Dictionary<string, WeakReference>();
		private static Dictionary<string, ImageLoadingCompletedEventHandler> pendingImages = new Dictionary<string, ImageLoadingCompletedEventHandler>();
		#endregion
	}
}
