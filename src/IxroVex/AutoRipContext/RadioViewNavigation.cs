/*
 * Keeps a stack-like history of radio view navigation items in which the last entry is the current
 * view. Callers push items with AddToHistory, step back with BackContext and query HasHistory and
 * IsHomeAvailable to decide which controls to offer. HomeContext only builds a root item; it does
 * not change the history.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxroVex.AutoRipContext
{
	public class RadioViewNavigation
	{
		private List<RTListLabelItem> _historyNavigationList;
		public List<RTListLabelItem> HistoryNavigationList { get { return this._historyNavigationList; } }
		private QueryBuilder _query;

		public RadioViewNavigation(QueryBuilder query)
		{
			this._historyNavigationList = new List<RTListLabelItem>();
			this._query = query;
		}

		public RTListLabelItem CurrentNavigation
		{
			get
			{
				// An empty history yields null, so callers must handle a missing current view.
				if (_historyNavigationList.Count > 0)
					return _historyNavigationList[_historyNavigationList.Count - 1];
				else
					return null;
			}
		}

		public RTListLabelItem FindLast(eRadioViewNavigationType tp)
		{
			return _historyNavigationList.LastOrDefault(i => i.NavType == tp);
		}

		public void AddToHistory(RTListLabelItem node)
		{
			// A search that directly follows another search replaces the top entry instead of
			// being pushed, so several searches in a row cost the user a single Back step.
			if (node.NavType == eRadioViewNavigationType.search && CurrentNavigation != null && CurrentNavigation.NavType == eRadioViewNavigationType.search)
				_historyNavigationList[_historyNavigationList.Count - 1] = node;
			else
				_historyNavigationList.Add(node);
		}

		public RTListLabelItem BackContext()
		{
			RTListLabelItem node = null;
			// The oldest entry is never removed here; with one or zero entries nothing changes and
			// null is returned, which matches HasHistory being false.
			if (_historyNavigationList.Count >= 2)
			{
				_historyNavigationList.RemoveAt(_historyNavigationList.Count - 1);
				node = _historyNavigationList[_historyNavigationList.Count - 1];
			}
			return node;
		}

		public RTListLabelItem HomeContext()
		{
			return new RTListLabelItem() { NavType = eRadioViewNavigationType.main, Context = QueryBuilder.ROOT_CONTEXT };
		}

		public bool HasHistory
		{
			get { return (_historyNavigationList.Count > 1); }
		}

		public bool IsHomeAvailable
		{
			get
			{
				if (CurrentNavigation != null && CurrentNavigation.NavType != eRadioViewNavigationType.main)
					return true;
				else
					return false;
			}
		}
	}
}
