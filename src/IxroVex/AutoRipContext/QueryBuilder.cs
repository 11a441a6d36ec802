/*
 * Builds the query URLs for the radio station service, starting from
 * TormeraViewServers.BestServer. The constructor fills the static URL templates, so every new
 * instance rewrites them for all instances. It also keeps the restrictions model for that
 * instance. Each public Build… method fills a template and appends the shared parameters through
 * AddCommonParam. Most of them also append filter parameters through AddRestrictionParams.
 * ConcatParam joins the pieces and drops null parameters. The static settings, such as
 * CountryCode, TormeraVersion, CurrentLanguage, SortType, Latitude and Longitude, are global and
 * are read at build time, so set them before building.
 */
using System;
using System.Web;

namespace IxroVex.AutoRipContext
{
	public class QueryBuilder
	{
		protected static string REQUEST_SERVERS_URL;
		protected static string WISHHUNTING_SERVER_URL;
		protected static string BASE_URL;
		protected static string MASS_RIP_URL;
		protected static string MIRRORS_URL;
		protected static string STATIONS_COUNT_URL;

		public static string GENRE_LOGO_URL;
		public static string MAIN_LOGO_URL;
		public static string STATION_LOGO_URL;

		protected RadioStationsRestrictionsDataModel _restrictions;
		
		public QueryBuilder(RadioStationsRestrictionsDataModel rst)
		{
			System.UriBuilder urlConnect = new System.UriBuilder(TormeraViewServers.BestServer);
			// This template already ends in '?', so the first parameter ConcatParam adds is not
			// preceded by '&'.
			REQUEST_SERVERS_URL = urlConnect.Uri.AbsoluteUri + "2012/radio_view_from_favs.php?";
			WISHHUNTING_SERVER_URL = urlConnect.Uri.AbsoluteUri + "2012/radio_view_from_tc.php?url={0}&streamId={1}";
			// {0} receives a single "context=…" or "query=…" pair; the other parameters are
			// appended after it.
			BASE_URL = urlConnect.Uri.AbsoluteUri + "2012/radio_view.php?{0}";
			MASS_RIP_URL = urlConnect.Uri.AbsoluteUri + "2012/radio_view_for_ripping.php?{0}";
			MIRRORS_URL = urlConnect.Uri.AbsoluteUri+ "2012/radio_view_get_all_mirrors.php?streamId={0}";

			GENRE_LOGO_URL = urlConnect.Uri.AbsoluteUri + "{0}";
			MAIN_LOGO_URL = urlConnect.Uri.AbsoluteUri + "{0}";
			STATION_LOGO_URL = urlConnect.Uri.AbsoluteUri + "radio_logo/{0}";

			STATIONS_COUNT_URL = urlConnect.Uri.AbsoluteUri + "2012/radio_view_stations_count.php?";

			_restrictions = rst;
		}

		public static string Latitude
		{
			get;
			set;
		}

		public static string Longitude
		{
			get;
			set;
		}
				
		public static eStationsSortType SortType
		{
			get;
			set;
		}

		static string url = "http://artists2.example";
		public static string ROOT_CONTEXT = "/";
		public static string CONTEXT_SEPARATOR = "/";
		

		#region RESTRICTION_PARAMS

		protected string MassRippingParam
		{
			get
			{
				return "massRecording=1";
			}
		}
		
		/// <summary>
		/// This generic limit uses the MP3 browsing bitrate. It applies only in simple mode. A
		/// value of -1 means no limit, and the null it returns is skipped by ConcatParam.
		/// </summary>
		protected string MinBrowseBitrateParam
		{
			get 
			{
				if (_restrictions != null)
				{
					if (_restrictions.MinMP3BrowsingBitrate != -1)
					{
						return string.Format("stream_minq={0}", _restrictions.MinMP3BrowsingBitrate);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Each per-format limit is emitted only when its format is enabled and its bitrate is not
		/// -1. This holds for every Min…BitrateParam in advanced mode.
		/// </summary>
		protected string MinMP3BrowseBitrateParam
		{
			get
			{
				if (_restrictions != null)
				{
					if (_restrictions.MinMP3BrowsingBitrate != -1 && _restrictions.EnableMP3Browsing)
					{
						return string.Format("mp3_minq={0}", _restrictions.MinMP3BrowsingBitrate);
					}
				}
				return null;
			}
		}

		protected string MinWMABrowseBitrateParam
		{
			get
			{
				if (_restrictions != null)
				{
					if (_restrictions.MinWMABrowsingBitrate != -1 && _restrictions.EnableWMABrowsing)
					{
						return string.Format("wma_minq={0}", _restrictions.MinWMABrowsingBitrate);
					}
				}
				return null;
			}
		}

		protected string MinAACBrowseBitrateParam
		{
			get
			{
				if (_restrictions != null)
				{
					if (_restrictions.MinAACBrowsingBitrate != -1 && _restrictions.EnableAACBrowsing)
					{
						return string.Format("aac_minq={0}", _restrictions.MinAACBrowsingBitrate);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Unlike the bitrate limits, this has no -1 sentinel. Whenever restrictions exist, the
		/// value is sent as it is.
		/// </summary>
		protected string MinRecordabilityBrowseParam
		{
			get
			{
				if (_restrictions != null)
				{
					return string.Format("recordability_min={0}", _restrictions.BrowsingMinRecordability);
				}
				return null;
			}
		}

		protected string MinMP3MassRippingBitrateParam
		{
			get
			{
				if (_restrictions != null)
				{
					if (_restrictions.MinMP3MassRippingBitrate != -1 && _restrictions.EnableMP3MassRipping)
					{
						return string.Format("mp3_minq={0}", _restrictions.MinMP3MassRippingBitrate);
					}
				}
				return null;
			}
		}

		protected string MinWMAMassRippingBitrateParam
		{
			get
			{
				if (_restrictions != null)
				{
					if (_restrictions.MinWMAMassRippingBitrate != -1 && _restrictions.EnableWMAMassRipping)
					{
						return string.Format("wma_minq={0}", _restrictions.MinWMAMassRippingBitrate);
					}
				}
				return null;
			}
		}

		protected string MinAACMassRippingBitrateParam
		{
			get
			{
				if (_restrictions != null)
				{
					if (_restrictions.MinAACMassRippingBitrate != -1 && _restrictions.EnableAACMassRipping)
					{
						return string.Format("aac_minq={0}", _restrictions.MinAACMassRippingBitrate);
					}
				}
				return null;
			}
		}

		protected string MinRecordabilityMassRippingParam 
		{
			get 
			{
				if (_restrictions != null)
				{
					return string.Format("recordability_min={0}", _restrictions.MassRippingMinRecordability);
				}
				return null;
			}
		}

		protected string StreamFormatBrowseParam
		{
			get
			{
				// The formats are gathered with leading commas and trimmed afterwards. With MP3
				// and AAC enabled, ",mp3,aac" becomes "stream_format=mp3,aac". With all three
				// enabled it becomes "stream_format=all". With none enabled the string stays empty
				// and the parameter is dropped.
				string format = string.Empty;
				if (_restrictions != null)
				{
					if (_restrictions.EnableMP3Browsing)
						format += ",mp3";
					if (_restrictions.EnableWMABrowsing)
						format += ",wma";
					if (_restrictions.EnableAACBrowsing)
						format += ",aac";
					
					if (_restrictions.EnableMP3Browsing && _restrictions.EnableWMABrowsing && _restrictions.EnableAACBrowsing)
						format = "all";

					format = format.Trim(',');
				}
				if (!string.IsNullOrEmpty(format))
					return "stream_format=" + format;
				return null;
			}
		}

		/// <summary>
		/// Same rule as StreamFormatBrowseParam, but it reads the mass-ripping flags.
		/// </summary>
		protected string StreamFormatMassRippingParam
		{
			get
			{
				string format = string.Empty;
				if (_restrictions != null)
				{
					if (_restrictions.EnableMP3MassRipping)
						format += ",mp3";
					if (_restrictions.EnableWMAMassRipping)
						format += ",wma";
					if (_restrictions.EnableAACMassRipping)
						format += ",aac";

					if (_restrictions.EnableMP3MassRipping && _restrictions.EnableWMAMassRipping && _restrictions.EnableAACMassRipping)
						format = "all";

					format = format.Trim(',');
				}
				if (!string.IsNullOrEmpty(format))
					return "stream_format=" + format;
				return null;
			}
		}

		protected string StreamGroupingParam
		{
			get 
			{
				if (_restrictions != null)
				{
					// Sends the filter's numeric enum value, not its name.
					return string.Format("stream_grouping={0}", (int)_restrictions.MultiStreamsFilter);
				}
				return null;
			}
		}
		
		#endregion

		#region common_params
		protected string CountryParam
		{
			get
			{
				return string.Format("country={0}", CountryCode);
			}
		}

		protected string TormeraKindParam
		{
			get
			{
				return "tormera_kind=PC";
			}
		}

		protected string TormeraVersionParam
		{
			get
			{
				return string.Format("tormera_version={0}",TormeraVersion);
			}
		}

		/// <summary>
		/// An empty language is stored back into the static CurrentLanguage as "en", so later reads
		/// see "en" too.
		/// </summary>
		protected string LanguageParam
		{
			get
			{
				if (string.IsNullOrEmpty(CurrentLanguage))
				{
					CurrentLanguage = "en";
				}
				return "lang=" + CurrentLanguage;
			}
		}

		protected string SortTypeParam
		{
			get
			{
				// Any sort type without its own case falls back to rank ordering.
				switch (SortType)
				{
					case eStationsSortType.Ranking:
						return "orderby=rank";
					case eStationsSortType.Alphabet:
						return "orderby=alpha";
					case eStationsSortType.CutQuality:
						return "orderby=cut_qlt";
					case eStationsSortType.Bitrate:
						return "orderby=bit_scr";
					case eStationsSortType.None:
						return "orderby=none";
					default:
						return "orderby=rank";
				}
			}
		}
		#endregion

		public static string CountryCode
		{
			get;
			set;
		}

		public static string TormeraVersion
		{
			get;
			set;
		}

		public static string CurrentLanguage
		{
			get;
			set;
		}


		#region url_methods
		protected string BuildSearchUrl(string txt, bool massRipping)
		{
			string baseurl = BASE_URL;
			if (massRipping)
			{
				baseurl = MASS_RIP_URL;
			}
			// The search text is URL-encoded before it is placed into the template.
			string url = string.Format(baseurl, string.Format("query={0}", HttpUtility.UrlEncode(txt)));
			return AddCommonParam(url, true);
		}

		/// <summary>
		/// Adds '&amp;' only when the URL does not already end in '&amp;' or '?'. Example:
		/// "…radio_view.php?context=x" plus "country=DE" gives
		/// "…radio_view.php?context=x&amp;country=DE". "…favs.php?" plus the same gives
		/// "…favs.php?country=DE". A null or empty param returns the URL unchanged.
		/// </summary>
		protected string ConcatParam(string url, string param)
		{
			if (string.IsNullOrEmpty(param))
				return url;
			if (!url.EndsWith("&") && !url.EndsWith("?"))
			{
				url += "&";
			}
			url += param;
			return url;
		}

		/// <summary>
		/// stream_grouping is added first whenever restrictions exist. Simple mode adds a format
		/// list, one generic bitrate and the recordability limit. Advanced mode adds per-format
		/// limits, and only in this mode does massRipping pick which set of settings is used. Any
		/// other restrict type adds nothing more.
		/// </summary>
		protected string AddRestrictionParams(string url, bool massRipping)
		{
			url = ConcatParam(url, StreamGroupingParam);
			if (_restrictions != null)
			{
				if (_restrictions.RestrictType == RadioStationsRestrictionsDataModel.eRestrictType.simple)
				{
					url = ConcatParam(url, StreamFormatBrowseParam);
					url = ConcatParam(url, MinBrowseBitrateParam);
					url = ConcatParam(url, MinRecordabilityBrowseParam);
				}
				else if (_restrictions.RestrictType == RadioStationsRestrictionsDataModel.eRestrictType.advanced)
				{
					if (massRipping)
					{
						url = ConcatParam(url, StreamFormatMassRippingParam);
						url = ConcatParam(url, MinMP3MassRippingBitrateParam);
						url = ConcatParam(url, MinWMAMassRippingBitrateParam);
						url = ConcatParam(url, MinAACMassRippingBitrateParam);
						url = ConcatParam(url, MinRecordabilityMassRippingParam);
					}
					else
					{
						url = ConcatParam(url, StreamFormatBrowseParam);
						url = ConcatParam(url, MinMP3BrowseBitrateParam);
						url = ConcatParam(url, MinWMABrowseBitrateParam);
						url = ConcatParam(url, MinAACBrowseBitrateParam);
						url = ConcatParam(url, MinRecordabilityBrowseParam);
					}
				}
			}
			return url;
		}

		protected string AddCommonParam(string url, bool useOrder)
		{
			url = ConcatParam(url, CountryParam);
			url = ConcatParam(url, TormeraKindParam);
			url = ConcatParam(url, TormeraVersionParam);
			// When useOrder is false, the shared static SortType is briefly set to None so that
			// "orderby=none" is emitted. It is then restored, so the caller's chosen sort
			// survives.
			eStationsSortType currentSortType = SortType;
			if (!useOrder)
			{
				SortType = eStationsSortType.None;
			}
			url = ConcatParam(url, SortTypeParam);
			if (!useOrder)
			{
				SortType = currentSortType;
			}
			url = ConcatParam(url, LanguageParam);
			return url;
		}

		protected string AddLimitParam(string url, int maxCount)
		{
			return ConcatParam(url, string.Format("limit={0}", maxCount));
		}

		protected string BuildUrl(string ctx, bool massRipping)
		{
			string baseurl = BASE_URL;
			if (massRipping)
			{
				baseurl = MASS_RIP_URL;
			}
			// ctx is inserted as it is, with no encoding, unlike the search text.
			string url = string.Format(baseurl, string.Format("context={0}", ctx));
			return AddCommonParam(url, true);
		}

		public string BuildUrl(eRadioViewNavigationType tpe, string ctx, string target, bool massRipping)
		{
			string url = string.Empty;
			switch (tpe)
			{
				case eRadioViewNavigationType.normal:
				case eRadioViewNavigationType.artist:
				case eRadioViewNavigationType.genre:
				case eRadioViewNavigationType.country:
				case eRadioViewNavigationType.main:
					url = BuildUrl(ctx, massRipping);
					break;
				case eRadioViewNavigationType.local:
					// The coordinates are appended after the common parameters and before the
					// restriction parameters. They are raw, unencoded string values.
					url = BuildUrl(ctx, massRipping) + "&latitude=" + Latitude + "&longitude=" + Longitude;
					break;
				case eRadioViewNavigationType.search:
					url = BuildSearchUrl(target, massRipping);
					break;
				default:
					break;
			}

			url = AddRestrictionParams(url, massRipping);
			return url;
		}

		public string BuildStreamMirrorsUrl(int streamId)
		{
			string url = string.Format(MIRRORS_URL, streamId);
			return AddCommonParam(url, true);
		}

		public string BuildWishHuntingServerUrl(string url,int streamId)
		{
			string requestUrl = string.Format(WISHHUNTING_SERVER_URL, HttpUtility.UrlEncode(url), streamId);
			return AddCommonParam(requestUrl, true);
		}

		public string BuildRequestServersUrl(int maxCount, bool massRipping,bool useCurrentOrder)
		{
			// When useCurrentOrder is false, the list is requested with orderby=none.
			string url = AddCommonParam(REQUEST_SERVERS_URL,useCurrentOrder);
			if (massRipping)
			{
				url = ConcatParam(url, MassRippingParam);
			}
			url = AddRestrictionParams(url, massRipping);
			// A maxCount of -1 means no limit parameter is sent.
			if (maxCount != -1)
			{
				url = AddLimitParam(url, maxCount);
			}
			return url;
		}

		public string BuildStationsCountUrl(bool massRiping)
		{
			// The count request carries only the country and the restriction filters. It has no
			// kind, version, sort or language parameters.
			string url = ConcatParam(STATIONS_COUNT_URL, CountryParam);
			return AddRestrictionParams(url, massRiping);
		}

		#endregion
	}
}
