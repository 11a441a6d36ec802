/*
 * Hands out rip servers from a list one at a time through an internal cursor, and can look up a
 * single remote server by stream URL. InitSource installs a list and rewinds the cursor, GetNext
 * advances it, and ResetIndex starts the same list over. The remote lookup fetches JSON from a URL
 * built by the shared QueryBuilder and parses it into a server response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jData;

namespace IxroVex.AutoRipContext
{
	public class RipServerPickupMechanism
	{
		protected List<RTListServerItem> _sourceList;
		protected int currentIndex;
		protected QueryBuilder _queryBuilder;

		public RipServerPickupMechanism(QueryBuilder qb)
		{
			this._sourceList = new List<RTListServerItem>();
			this._queryBuilder = qb;
		}

		public List<RTListServerItem> SourceList
		{
			set
			{
				this._sourceList = value;
			}
		}

		private RTListServerItem CreateLocalServer()
		{
			return new RTListServerItem(new Station
			{
				Name = "Local test station",
				Country = "RO",
				StationId = 1,
				StreamId = 1,
				Tags = 1,
				StreamType = 1,
				StreamUrl = "http://192.168.20.153:8000",
				Bitrate = 128,
				Cover = "http://ecx.images-amazon.com/images/I/51ZEfdiT3kL.jpg"
			});
		}

		public void InitSource(List<RTListServerItem> src)
		{
			this.SourceList = src;
			this.currentIndex = 0;
		}

		public void ResetIndex()
		{
			this.currentIndex = 0;
		}

		public RTListServerItem GetNext()
		{
			RTListServerItem result = null;

			// When the cursor has passed the end, or the list is null, the cursor stays put and
			// null is returned. This also covers a list assigned through SourceList alone, which
			// leaves a stale index.
			if (this._sourceList != null && this.currentIndex < this._sourceList.Count)
			{
				result = this._sourceList[this.currentIndex];
				this.currentIndex++;
			}

			return result;
		}

		public RTListServerItem FindRemoteServerByStreamUrl(String url, int streamID)
		{
			var auto = new AutoRipRemoteData(true);
			var autoParser = new AutoRipServerListParser();
			// The request URL is built from both the stream URL and the stream id.
			var json = auto.GetData(this._queryBuilder.BuildWishHuntingServerUrl(url, streamID));
			var response = (RadioViewServerResponse)autoParser.Parse(json);

			// Only the first server item in the parsed response is returned; an empty or missing
			// list gives null.
			if (response != null && response.ServerList != null && response.ServerList.Count > 0)
				return response.ServerList.OfType<RTListServerItem>().FirstOrDefault();
			else
				return null;
		}
	}
}
