/*
 * Small helpers for the network view model. Several predicates match an APIndex against either the
 * master index or the selected item, for use in searches over modules and analysis tuples. Three
 * timer tick handlers hand their sender and arguments unchanged to the matching background
 * analysis routines. Other helpers only set the WaitingSystem flag or the DebugPage string.
 */
using System;
using Zallevia.DialogService;
using System.Windows;
using AP_Tool.ObjectModels;
using Json_Handling.APDD_Basic;
using System.Text.Json.Nodes;
using static AP_Tool.Helper.APHelpers;
using AP_Tool.Helper;
using AP_Tool.Properties;
using AP_Tool.Views;
using System.Runtime.CompilerServices;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using CommunityToolkit.Mvvm.ComponentModel;

using System.Net.NetworkInformation;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
		/// <summary>
		/// Matches a tuple whose first item equals the selected item's APIndex, the same test as
		/// findSelectedItem.
		/// </summary>
		private bool findItem(Tuple<ushort, APAnalysis> sel)
		{
			if (sel.Item1 == SelectedItem.APIndex)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Each tick handler forwards sender and event args as received, so the analysis runs on
		/// the timer's schedule.
		/// </summary>
		private void BackgroundSystemAnalysisTimer_Tick(object sender, EventArgs e)
		{
			BackgroundSystemAnalysis(sender, e);
        }
        private void BackgroundHealthSystemAnalysisTimer_Tick(object sender, EventArgs e)
        {
            BackgroundHealthSystemAnalysis(sender, e);
        }
        private void BackgroundHealthSystemAnalysisTimerGUI_Tick(object sender, EventArgs e)
        {
            BackgroundHealthSystemAnalysisGUI(sender, e);
        }

        /// <summary>
        /// A module counts as master when its APIndex equals the stored _apindexmaster.
        /// </summary>
        private bool isMaster(APModule e)
		{
			return (e.APIndex == _apindexmaster);
		}

		private bool findSelectedItem(Tuple<ushort, APAnalysis> e)
		{
			return (e.Item1 == SelectedItem.APIndex);
		}


		private bool isMasterModule(APModule c)
        {
            return (c.APIndex == _apindexmaster);
        }

		/// <summary>
		/// Only raises WaitingSystem; StopWaitingDialog must clear it again afterwards.
		/// </summary>
		private void StartWaitingDialog()
		{
			WaitingSystem = true;
		}

		private void StopWaitingDialog()
		{
			WaitingSystem = false;
		}

		private void StartTestLEDs()
		{
			TestLEDsThread();
		}


		private bool isMasterItem(APModule e)
		{
			return (e.APIndex == _apindexmaster);
		}

		/// <summary>
		/// Builds the page address from the master address's string form and stores it in DebugPage
		/// without opening anything here.
		/// </summary>
		private void OpenWebClient()
		{
            DebugPage = $"http://{_apmasteraddress.ToString()}/debug.htm";
        }
        /// <summary>
        /// Uses the same master host as OpenWebClient but the CGI debug path.
        /// </summary>
        private void OpenWebClientCGI()
        {
            DebugPage = $"http://{_apmasteraddress.ToString()}/cgi-bin/ap-debug";
        }

        private void OpenDebugWebClient()
        {
            DebugPage = $"http://{_apmasteraddress.ToString()}/debug.htm";
        }

        private void OpenCGIWebClient()
        {
            DebugPage = $"http://{_apmasteraddress.ToString()}/cgi-bin/ap-debug";
        }

    }
}
