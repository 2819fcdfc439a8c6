/*
 * Builds the inbox screen in code: a pull-to-refresh view wraps a scroll view with a header, a
 * banner strip, six titled horizontal card sections and two checkmark animations. Each section
 * binds its visibility to its collection's Count through the hide-if-zero converter, so an empty
 * collection hides it. Each section also sends single selections to one handler of the view. The
 * template classes keep a reference to the view so their factories can call its card builders each
 * time an item is shown.
 */
using System;
using System.Linq;

using LanneVia.Converters;
using FFImageLoading.Forms;
using Lottie.Forms;
using Xamarin.Forms;

namespace LanneVia.Views.Inbox
{
	public partial class InboxNewView : ContentView
	{
		// The named elements that InitializeComponent builds.
		RefreshView refreshView;
		Image CurrentPageTitle;
		Image bell;
		CachedImage HeaderUserImage;
		CachedImage HasNotOpenedOwnProfileImage;
		StackLayout bannersStackLayout;
		StackLayout topQuestionsStackLayout;
		CollectionView topQuestions;
		/// <summary>
		/// IsPlaying and IsVisible bind to the same flag, so each checkmark plays once (Loop is
		/// false) when its flag becomes true.
		/// </summary>
		AnimationView topCheckmark;
		AnimationView bottomCheckmark;
		StackLayout highlightsStackLayout;
		StackLayout answersStackLayout;
		StackLayout restQuestionsStackLayout;
		StackLayout quizesStackLayout;
		StackLayout communityNewsStackLayout;

		private void InitializeComponent()
		{
			Resources = new ResourceDictionary
			{
				{ "ShowIfZeroCvt", new ShowIfZeroConverter() },
				{ "HideIfZeroCvt", new HideIfZeroConverter() },
				{ "HideIfEmptyCvt", new HideIfEmptyConverter() }
			};
			var hideIfZero = (IValueConverter)Resources["HideIfZeroCvt"];

			StackLayout CreateSection(string countPath, double height, string title, string itemsPath,
				EventHandler<SelectionChangedEventArgs> selectionChanged, DataTemplate itemTemplate,
				out CollectionView collectionView)
			{
				var section = new StackLayout
				{
					HeightRequest = height,
					Margin = new Thickness(0, 0, 0, 15)
				};
				section.SetBinding(VisualElement.IsVisibleProperty, new Binding(countPath, converter: hideIfZero));

				var titleLabel = new Label
				{
					Text = title,
					Padding = new Thickness(15, 0, 0, 0),
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
					TextColor = Color.White
				};
				section.Children.Add(titleLabel);

				collectionView = new CollectionView
				{
					ItemsLayout = LinearItemsLayout.Horizontal,
					SelectionMode = SelectionMode.Single,
					ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
					Header = new StackLayout { WidthRequest = 10 },
					ItemTemplate = itemTemplate,
					Footer = new StackLayout { WidthRequest = 10 }
				};
				collectionView.SetBinding(ItemsView.ItemsSourceProperty, itemsPath);
				collectionView.SelectionChanged += selectionChanged;
				section.Children.Add(collectionView);

				return section;
			}

			StackLayout CreateCheckmark(string visiblePath, out AnimationView checkmark)
			{
				var layout = new StackLayout
				{
					Padding = new Thickness(50, 0),
					Margin = new Thickness(0, 0, 0, 15)
				};
				layout.SetBinding(VisualElement.IsVisibleProperty, visiblePath);

				checkmark = new AnimationView
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = 360,
					WidthRequest = 360
				};
				checkmark.SetValue(AnimationView.AnimationProperty, "checkmark.json");
				checkmark.SetBinding(AnimationView.IsPlayingProperty, visiblePath);
				checkmark.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
				checkmark.SetValue(AnimationView.LoopProperty, false);
				layout.Children.Add(checkmark);

				return layout;
			}

			refreshView = new RefreshView();
			refreshView.SetDynamicResource(RefreshView.RefreshColorProperty, "PullToRefreshControlColor");
			refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
			refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

			var scrollView = new ScrollView
			{
				VerticalScrollBarVisibility = ScrollBarVisibility.Never,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			var grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var content = new StackLayout();
			Grid.SetRow(content, 0);

			// Header
			var header = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 65,
				Padding = new Thickness(0)
			};

			var headerGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			CurrentPageTitle = new Image
			{
				Margin = new Thickness(7, 0, 0, 0),
				Source = ImageSource.FromFile("logo.png"),
				HeightRequest = 35,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetColumn(CurrentPageTitle, 0);
			headerGrid.Children.Add(CurrentPageTitle);

			bell = new Image
			{
				Margin = new Thickness(7, 0, 0, 0),
				HeightRequest = 35,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(bell, 0);
			var bellTap = new TapGestureRecognizer();
			bellTap.Tapped += Bell_Tapped;
			bell.GestureRecognizers.Add(bellTap);
			headerGrid.Children.Add(bell);

			HeaderUserImage = new CachedImage
			{
				Margin = new Thickness(0, 0, 10, 0),
				Aspect = Aspect.AspectFill,
				HeightRequest = 35,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 35
			};
			Grid.SetRow(HeaderUserImage, 0);
			Grid.SetColumn(HeaderUserImage, 1);
			var userImageTap = new TapGestureRecognizer();
			userImageTap.Tapped += OnHeaderUserImagePressed;
			HeaderUserImage.GestureRecognizers.Add(userImageTap);
			headerGrid.Children.Add(HeaderUserImage);

			HasNotOpenedOwnProfileImage = new CachedImage
			{
				Margin = new Thickness(22, 15, 5, 0),
				Aspect = Aspect.AspectFit,
				HeightRequest = 14,
				HorizontalOptions = LayoutOptions.Start,
				Source = ImageSource.FromFile("tabiconreddot.png"),
				VerticalOptions = LayoutOptions.Start,
				WidthRequest = 14
			};
			Grid.SetRow(HasNotOpenedOwnProfileImage, 0);
			Grid.SetColumn(HasNotOpenedOwnProfileImage, 1);
			var redDotTap = new TapGestureRecognizer();
			redDotTap.Tapped += OnHeaderUserImagePressed;
			HasNotOpenedOwnProfileImage.GestureRecognizers.Add(redDotTap);
			headerGrid.Children.Add(HasNotOpenedOwnProfileImage);

			header.Children.Add(headerGrid);
			content.Children.Add(header);

			// Banners
			bannersStackLayout = new StackLayout
			{
				HeightRequest = 190,
				Margin = new Thickness(0, 0, 0, 15)
			};
			bannersStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Banners.Count", converter: hideIfZero));
			var banners = new CollectionView
			{
				ItemsLayout = LinearItemsLayout.Horizontal,
				SelectionMode = SelectionMode.Single,
				ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
				Header = new StackLayout { WidthRequest = 10 },
				ItemTemplate = new DataTemplate(new BannerTemplate { root = this }.LoadDataTemplate),
				Footer = new StackLayout { WidthRequest = 10 }
			};
			banners.SetBinding(ItemsView.ItemsSourceProperty, "Banners");
			banners.SelectionChanged += Banners_SelectionChanged;
			bannersStackLayout.Children.Add(banners);
			content.Children.Add(bannersStackLayout);

			// Questions selected for the user
			topQuestionsStackLayout = CreateSection("TopQuestions.Count", 360, "Für dich ausgewählte Fragen", "TopQuestions",
				TopQuestions_SelectionChanged,
				new DataTemplate(new TopQuestionTemplate { root = this }.LoadDataTemplate),
				out topQuestions);
			Grid.SetRow(topQuestionsStackLayout, 1);
			topQuestionsStackLayout.PropertyChanged += topQuestionsStackLayout_PropertyChanged;
			content.Children.Add(topQuestionsStackLayout);

			content.Children.Add(CreateCheckmark("IsTopCheckmarkVisible", out topCheckmark));

			// Topic of the month
			highlightsStackLayout = CreateSection("Highlights.Count", 221, "Thema des Monats", "Highlights",
				Highlights_SelectionChanged,
				new DataTemplate(new HighlightTemplate { root = this }.LoadDataTemplate),
				out _);
			content.Children.Add(highlightsStackLayout);

			// Top results
			answersStackLayout = CreateSection("Answers.Count", 268, "Top-Ergebnisse", "Answers",
				Answers_SelectionChanged,
				new DataTemplate(new AnswerTemplate { root = this }.LoadDataTemplate),
				out _);
			content.Children.Add(answersStackLayout);

			// Further popular questions
			restQuestionsStackLayout = CreateSection("RestQuestions.Count", 360, "Weitere beliebte Fragen", "RestQuestions",
				RestQuestions_SelectionChanged,
				new DataTemplate(new RestQuestionTemplate { root = this }.LoadDataTemplate),
				out _);
			content.Children.Add(restQuestionsStackLayout);

			content.Children.Add(CreateCheckmark("IsBottomCheckmarkVisible", out bottomCheckmark));

			// Quizzes
			quizesStackLayout = CreateSection("Quizes.Count", 221, "Quiz", "Quizes",
				Quizes_SelectionChanged,
				new DataTemplate(new QuizTemplate { root = this }.LoadDataTemplate),
				out _);
			content.Children.Add(quizesStackLayout);

			// Community news
			communityNewsStackLayout = CreateSection("CommunityNews.Count", 268, "Community", "CommunityNews",
				CommunityNews_SelectionChanged,
				new DataTemplate(new CommunityNewsTemplate { root = this }.LoadDataTemplate),
				out _);
			content.Children.Add(communityNewsStackLayout);

			grid.Children.Add(content);
			scrollView.Content = grid;
			refreshView.Content = scrollView;
			Content = refreshView;
		}

		// The item templates of the sections; each builds one card per item from the card builders
		// of this view: banners and quizzes the wide card (ImageUrlInboxBreaking), top and further
		// questions the tall card with its author (ImageUrlInbox), highlights and top results the
		// small card (ImageUrlInboxHighlight), community news the news card.
		private sealed class BannerTemplate
		{
			internal InboxNewView root;
			internal object LoadDataTemplate() => root.CreateBreakingQuestionTemplate().CreateContent();
		}

		private sealed class TopQuestionTemplate
		{
			internal InboxNewView root;
			internal object LoadDataTemplate() => root.CreateQuestionCard();
		}

		private sealed class HighlightTemplate
		{
			internal InboxNewView root;
			/// <summary>
			/// Ignores root and creates a new loader for every item, as AnswerTemplate does.
			/// </summary>
			internal object LoadDataTemplate() => new HighlightTemplateLoader().LoadDataTemplate();
		}

		private sealed class AnswerTemplate
		{
			internal InboxNewView root;
			internal object LoadDataTemplate() => new HighlightTemplateLoader().LoadDataTemplate();
		}

		private sealed class RestQuestionTemplate
		{
			internal InboxNewView root;
			internal object LoadDataTemplate() => root.CreateInboxItemTemplate().CreateContent();
		}

		private sealed class QuizTemplate
		{
			internal InboxNewView root;
			internal object LoadDataTemplate() => root.CreateInboxCardTemplate().CreateContent();
		}

		private sealed class CommunityNewsTemplate
		{
			internal InboxNewView root;
			internal object LoadDataTemplate() => new CommunityNewsTemplateLoader().LoadDataTemplate();
		}
	}
}
