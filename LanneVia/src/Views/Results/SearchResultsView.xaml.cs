/*
 * Searches stored questions and shows either a results list or a panel of tappable search
 * proposals loaded from configuration. A proposal tap and the search button both call
 * LoadSearchResults, which turns the list's refreshing indicator on and off around the database
 * query. The outcome decides the layout: with hits, only the results list is visible; with no hits
 * or a null result, the proposal header, the proposals and a no-result notice are shown instead.
 * The search box text is shared state: a proposal tap writes it, and the button reads it.
 */
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using NLog;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Results
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SearchResultsView : ContentView
	{
		private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		public SearchResultsView()
		{
			InitializeComponent();

			// The proposal panel is filled only when it starts empty; SetSearchProposals keeps
			// running asynchronously after the constructor returns.
			if (SearchProposals.Children.Count == 0)
			{
				SetSearchProposals();
			}
		}

		private async System.Threading.Tasks.Task SetSearchProposals()
		{
			// Clearing first stops a repeated call from adding each proposal a second time.
			SearchProposals.Children.Clear();

			List<string> searchProposals = await ConfigValues.GetSearchProposalsAsync();
			Logger.Debug($"Found {searchProposals.Count} search proposals.");

			foreach (string searchProposal in searchProposals)
			{
				Label searchProposalLabel = new Label
				{
					Text = searchProposal,
					TextColor = (Color)Application.Current.Resources["AppTextColor"],
					HorizontalTextAlignment = TextAlignment.Center
				};
				// Each label gets its own recognizer whose CommandParameter holds the proposal
				// text, so one shared handler can tell which label was tapped.
				TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += OnSearchProposalTapped;
				tapGestureRecognizer.CommandParameter = searchProposal;
				searchProposalLabel.GestureRecognizers.Add(tapGestureRecognizer);
				SearchProposals.Children.Add(searchProposalLabel);
				Logger.Debug("Added Search Proposal '" + searchProposal + "'.");
			}
		}

		private async void OnSearchProposalTapped(object sender, EventArgs e)
		{
			// Parameter carries the CommandParameter set in SetSearchProposals, which is the
			// proposal's text.
			string searchText = ((TappedEventArgs)e).Parameter.ToString();
			Logger.Debug("User clicked Search Proposal '" + searchText + "'.");

			// Writing the proposal into the box keeps the shown term matching the search, so
			// pressing the button afterwards repeats it.
			allCompletedQuestionsSearchBox.Text = searchText;
			List<Questions> searchResults = await LoadSearchResults(searchText);

			if (searchResults == null)
			{
				await UserDialogs.Instance.AlertAsync("Deine Suche konnte leider nicht durchgeführt werden. Bitte probiere es später erneut.", "Suche nicht erfolgreich");
			}

			// A null result and an empty list both fall back to the proposal layout, so the user
			// can pick another term.
			if ((searchResults == null) || (searchResults.Count == 0))
			{
				SearchProposalsHeader.IsVisible = true;
				SearchProposals.IsVisible = true;
				SearchNoResult.IsVisible = true;
				resultsListView.IsVisible = false;
			}
			else
			{
				SearchProposalsHeader.IsVisible = false;
				SearchProposals.IsVisible = false;
				SearchNoResult.IsVisible = false;
				resultsListView.IsVisible = true;
				resultsListView.SetItemsSource(searchResults);
			}
		}

		internal async System.Threading.Tasks.Task SetAnswers()
		{
		}

		private async System.Threading.Tasks.Task<List<Questions>> LoadSearchResults(string searchText)
		{
			resultsListView.SetIsRefreshing(true);

			Logger.Debug("Searching questions for '" + searchText + "'.");
			// A null result counts as a failed search: it is logged, the user is alerted, and the
			// caller still receives null.
			List<Questions> SearchResults = await App.dbConnectionManager.SearchQuestionsAsQuestionsAsync(searchText);

			if (SearchResults == null)
			{
				Logger.Debug("Search Result is null.");
				await UserDialogs.Instance.AlertAsync("Deine Suche konnte leider nicht durchgeführt werden. Bitte probiere es später erneut.", "Suche nicht erfolgreich");
			}
			else
			{
				Logger.Debug($"Search result contains {SearchResults.Count} questions.");
			}

			resultsListView.SetIsRefreshing(false);

			return SearchResults;
		}

		private async void OnCompletedQuestionsSearch_Clicked(object sender, EventArgs e)
		{
			General.TrackEvent("Searching questions");

			// Null, empty and shorter terms are refused with an alert before any query runs; for
			// example "ab" is rejected, while "abc" is searched.
			if (string.IsNullOrEmpty(allCompletedQuestionsSearchBox.Text))
			{
				await UserDialogs.Instance.AlertAsync($"Bitte gib mindestens {3} Buchstaben ein.", "Suchbegriff zu kurz");
			}
			else if (allCompletedQuestionsSearchBox.Text.Length < 3)
			{
				await UserDialogs.Instance.AlertAsync($"Bitte gib mindestens {3} Buchstaben ein.", "Suchbegriff zu kurz");
			}
			else
			{
				List<Questions> searchResults = await LoadSearchResults(allCompletedQuestionsSearchBox.Text);

				// Same visibility rule as after a proposal tap.
				if ((searchResults == null) || (searchResults.Count == 0))
				{
					SearchProposalsHeader.IsVisible = true;
					SearchProposals.IsVisible = true;
					SearchNoResult.IsVisible = true;
					resultsListView.IsVisible = false;
				}
				else
				{
					SearchProposalsHeader.IsVisible = false;
					SearchProposals.IsVisible = false;
					SearchNoResult.IsVisible = false;
					resultsListView.IsVisible = true;
					resultsListView.SetItemsSource(searchResults);
				}
			}
		}
	}
}
