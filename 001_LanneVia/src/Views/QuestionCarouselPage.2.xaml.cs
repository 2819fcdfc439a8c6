using LanneVia.Data;
using LanneVia.Helpers;
using NLog;
using Plugin.StoreReview;
using Plugin.StoreReview.Abstractions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views
{
    public partial class QuestionCarouselPage : ContentPage
    {
        /// <summary>
        /// Builds the multi-answer card: a scrolling question grid, a row with "no opinion" and
        /// "send", a pagination label and an optional progress bar. Returns null when the question
        /// has no options.
        /// </summary>
        private StackLayout CreateEditableMultiOptionsView(Questions currentQuestion, int currentPosition, int totalQuestions)
        {
			// Dict - Key: OptionID - Value: MultiAnswerQuestionButtonInfo
			Dictionary<int, MultiAnswerQuestionButtonInfo> multiAnswerQuestionButtonInfoDict = new Dictionary<int, MultiAnswerQuestionButtonInfo>();
			string selectedOptionsResult = string.Empty;
			StackLayout stackLayout = new StackLayout();
			ScrollView scrollView = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			Grid mainGrid = CreateEditableGridTemplate(currentQuestion, currentPosition, totalQuestions, isEditable: false, isMultiAnswer: true);
			Grid optionsGrid = new Grid()
			{
				StyleId = "Options",
			};

			List<QuestionOptions> lstQuestionOptions = App.dbConnectionManager.GetAllQuestionOptions(questionID: currentQuestion.ID);

			if (lstQuestionOptions.Count > 0)
			{
				_logger.Debug($"Found {lstQuestionOptions.Count.ToString()} options for current question '{currentQuestion.ID.ToString()}'");
				int columnsCount;

				// One option gets one column and three options get three. All other counts,
				// including two, use two columns.
				switch (lstQuestionOptions.Count)
				{
					case 1:
						columnsCount = 1;
						break;
					case 3:
						columnsCount = 3;
						break;
					default:
						columnsCount = 2;
						break;
				}

				Label noOpinionText = new Label
				{
					Text = "Keine Meinung",
					TextColor = Color.White,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Center,
					BackgroundColor = Color.Transparent
				};

				Label optionSave = new Label
				{
					Text = "Senden",
					TextColor = Color.White,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Center,
					BackgroundColor = Color.Transparent
				};

				// Keeps the starting font size so the Android size adjustment on the send label
				// can be undone.
				sendFontSize = optionSave.FontSize;

				Frame frmNoOpinion = new Frame
				{
					Content = noOpinionText,
					Padding = new Thickness(15),
					Margin = columnsCount == 1 ? new Thickness(50, 2) : new Thickness(2),
					BorderColor = Color.White,
					BackgroundColor = (Color)Application.Current.Resources["MultiAnswerUnSelectedButtonColor"],
					CornerRadius = 0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.End,
				};

				Frame frmSave = new Frame
				{
					Content = optionSave,
					Padding = new Thickness(15),
					Margin = columnsCount == 1 ? new Thickness(50, 2) : new Thickness(2),
					BorderColor = Color.White,
					BackgroundColor = (Color)Application.Current.Resources["MultiAnswerSelectedButtonColor"],
					CornerRadius = 0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.End
				};

				int rowIndex = 0;
				int columnIndex = 0;

				foreach (QuestionOptions questionOption in lstQuestionOptions)
				{
					// A new star-sized row is added whenever a row begins, so all rows share the
					// height equally.
					if (columnIndex == 0)
					{
						optionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
					}


					string optionText;
					// For "Links" question types, bracketed text goes through SplitLinkText. An
					// empty result falls back to the raw text.
					if (currentQuestion.QuestionType.Contains("Links"))
					{
						if (questionOption.OptionText.Contains("[") && questionOption.OptionText.Contains("]"))
						{
							optionText = SplitLinkText(questionOption.OptionText, isEditable: false);
							if (string.IsNullOrWhiteSpace(optionText))
							{
								// Not link
								optionText = questionOption.OptionText;
							}
						}
						else
						{
							optionText = questionOption.OptionText;
						}
					}
					else
					{
						optionText = questionOption.OptionText;
					}

					// Generate label for answer
					Label lblOptionText = new Label
					{
						Text = optionText,
						TextColor = (Color)Application.Current.Resources["MultiAnswerUnSelectedTextColor"],
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Center,
						FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						BackgroundColor = Color.Transparent
					};

					// Generate frame to be displayed in view
					Frame frmOption = new Frame
					{
						Content = lblOptionText,
						Padding = new Thickness(10, 20),
						Margin = columnsCount == 1 ? new Thickness(50, 2) : new Thickness(2),
						BorderColor = Color.White,
						BackgroundColor = (Color)Application.Current.Resources["MultiAnswerUnSelectedButtonColor"],
						CornerRadius = 0
					};


					// Generate tapping area
					TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
					tapGestureRecognizer.Tapped += (s, e) =>
					{
						bool changesTook = false;
						// Counted before this tap is applied, so a new pick is accepted only while
						// fewer than MaxAllowedAnswers are already selected.
						int selectedOptionsCount = multiAnswerQuestionButtonInfoDict.Values.Count(multiAnswerQuestionButton => multiAnswerQuestionButton.Selected);

						// Entries are created on the first accepted tap and then kept, only
						// toggled. Absence therefore means "never selected".
						if (multiAnswerQuestionButtonInfoDict.ContainsKey(questionOption.OptionID))
						{
							// Fetch selected/unselected information
							MultiAnswerQuestionButtonInfo info = multiAnswerQuestionButtonInfoDict[questionOption.OptionID];

							if (info.Selected)
							{
								// Switch to unselected
								info.Selected = false;
								// -1 marks "not ordered". The sort-number searches treat -1 as
								// "nothing picked yet".
								info.SortID = -1;

								changesTook = true;
							}
							else if (selectedOptionsCount < currentQuestion.MaxAllowedAnswers)
							{
								// Switch to selected

								// Set sortID
								int sortID = -1;
								// The next number is one past the highest SortID still held.
								// Unselected entries hold -1, so after picks 1 and 2 with 2
								// removed, the next pick gets 2 again.
								foreach (MultiAnswerQuestionButtonInfo multiAnswerQuestionButton in multiAnswerQuestionButtonInfoDict.Values)
								{
									if (multiAnswerQuestionButton.SortID > sortID)
									{
										sortID = multiAnswerQuestionButton.SortID;
									}
								}

								if (sortID == -1)
								{
									info.SortID = 1;
									// TabIndex mirrors SortID on the label. The renumbering on
									// deselect reads the order back from TabIndex rather than from
									// the dictionary.
									lblOptionText.TabIndex = 1;
								}
								else
								{
									info.SortID = sortID + 1;
									lblOptionText.TabIndex = sortID + 1;
								}


								info.Selected = true;
								changesTook = true;
							}
						}
						else
						{
							// Always use the default unselected colors to get the colors displayed
							// depending on selected/unselected status after the first tap on them
							if (selectedOptionsCount < currentQuestion.MaxAllowedAnswers)
							{
								MultiAnswerQuestionButtonInfo info = new MultiAnswerQuestionButtonInfo
								{
									Selected = true,
									OptionID = questionOption.OptionID,
									OptionText = lblOptionText.Text,
									SelectedColor = (Color)Application.Current.Resources["MultiAnswerSelectedButtonColor"],
									UnSelectedColor = (Color)Application.Current.Resources["MultiAnswerUnSelectedButtonColor"],
									SelectedTextColor = (Color)Application.Current.Resources["MultiAnswerSelectedTextColor"],
									UnSelectedTextColor = (Color)Application.Current.Resources["MultiAnswerUnSelectedTextColor"],
								};

								// Set sortID
								int sortID = -1;
								foreach (MultiAnswerQuestionButtonInfo multiAnswerQuestionButton in multiAnswerQuestionButtonInfoDict.Values)
								{
									if (multiAnswerQuestionButton.SortID > sortID)
									{
										sortID = multiAnswerQuestionButton.SortID;
									}
								}

								if (sortID == -1)
								{
									info.SortID = 1;
									lblOptionText.TabIndex = 1;
								}
								else
								{
									info.SortID = sortID + 1;
									lblOptionText.TabIndex = sortID + 1;
								}


								multiAnswerQuestionButtonInfoDict.Add(questionOption.OptionID, info);
								changesTook = true;
							}
						}

						// A tap refused at the limit leaves changesTook false, so colors and text
						// stay as they were.
						if (changesTook && multiAnswerQuestionButtonInfoDict.ContainsKey(questionOption.OptionID))
						{
							// Fetch selected/unselected information
							MultiAnswerQuestionButtonInfo info = multiAnswerQuestionButtonInfoDict[questionOption.OptionID];

							if (info.Selected)
							{
								// Switch to selected
								frmOption.BackgroundColor = info.SelectedColor;
								frmOption.Opacity = 60;
								lblOptionText.TextColor = info.SelectedTextColor;

								if (currentQuestion.StoreAnswerOrder)
								{
									// The order number is appended to the visible text. The
									// deselect branch parses it back out from there.
									lblOptionText.Text = $"{lblOptionText.Text} ({info.SortID.ToString()})";
								}
							}
							else
							{
								// Switch to unselected
								frmOption.BackgroundColor = info.UnSelectedColor;
								frmOption.Opacity = 60;
								lblOptionText.TextColor = info.UnSelectedTextColor;

								// Stays at 100000 when answer order is not stored, so the
								// renumbering loop below finds no label with a higher TabIndex and
								// changes nothing.
								int selectedSortID_Value = 100000;
								if (currentQuestion.StoreAnswerOrder)
								{
									// The label text ends in " (n)" here, because it was appended
									// on selection. Option text that itself holds "(" or ")" makes
									// these indexes point at the wrong pair.
									int startIndex = lblOptionText.Text.IndexOf("(", StringComparison.Ordinal);
									int endIndex = lblOptionText.Text.IndexOf(")", StringComparison.Ordinal);
									selectedSortID_Value = Convert.ToInt32(lblOptionText.Text.Substring(
										startIndex: startIndex + 1,
										length: endIndex - startIndex - 1));

									lblOptionText.Text = lblOptionText.Text.Substring(0, startIndex)
																	.Trim();
								}

								lblOptionText.TabIndex = -1;
								info.SortID = -1;

								// Closes the gap left by the removed number. Example: picks 1, 2,
								// 3 and 2 is removed, so 3 becomes 2 in both the label and the
								// matching info. Every child of the options grid is a Frame, so
								// the cast holds.
								foreach (var gridElement in optionsGrid.Children)
								{
									if (((Frame)gridElement).Content is Label currentLabel &&
									    currentLabel.TabIndex > selectedSortID_Value)
									{
										int sort_id_index = currentLabel.Text.IndexOf("(", StringComparison.Ordinal);

										foreach (MultiAnswerQuestionButtonInfo multiAnswerQuestionButton in multiAnswerQuestionButtonInfoDict.Values)
										{
											if (multiAnswerQuestionButton.SortID == currentLabel.TabIndex)
											{
												multiAnswerQuestionButton.SortID -= 1;
											}
										}

										currentLabel.TabIndex -= 1;
										currentLabel.Text = currentLabel.Text.Substring(0, sort_id_index) +
														"(" + currentLabel.TabIndex.ToString() + ")";
									}
								}
							}
						}

						// Update send/no-opinion buttons
						selectedOptionsCount = 0;
						// Rebuilt from scratch on every tap as "id;id;", with a trailing separator
						// that the send handler strips.
						selectedOptionsResult = string.Empty;
						foreach (MultiAnswerQuestionButtonInfo multiAnswerQuestionButton in multiAnswerQuestionButtonInfoDict.Values)
						{
							if (multiAnswerQuestionButton.Selected)
							{
								selectedOptionsCount++;
								selectedOptionsResult += $"{multiAnswerQuestionButton.OptionID.ToString()};";
							}
						}

						if (selectedOptionsCount > 0)
						{
							frmSave.IsEnabled = true;
							frmSave.BackgroundColor = (Color)Application.Current.Resources["MultiAnswerUnSelectedButtonColor"];
							frmSave.Opacity = 60;

							if (Device.RuntimePlatform == "Android")
							{
								// On Android the font shrinks by one step when the count reaches
								// one or ten digits' worth. Other counts restore the stored size,
								// so the step is not applied twice in a row.
								if (selectedOptionsCount == 1 || selectedOptionsCount == 10)
								{
									optionSave.FontSize = optionSave.FontSize - 1;
								}
								else
								{
									optionSave.FontSize = sendFontSize;
								}
							}

							optionSave.Text = $"[{selectedOptionsCount}] Senden";

							// While any option is picked, "no opinion" is disabled, so the two
							// answers exclude each other.
							frmNoOpinion.IsEnabled = false;
							frmNoOpinion.BackgroundColor = (Color)Application.Current.Resources["MultiAnswerSelectedButtonColor"];
						}
						else
						{
							frmSave.IsEnabled = false;
							frmSave.BackgroundColor = (Color)Application.Current.Resources["MultiAnswerSelectedButtonColor"];
							frmSave.Opacity = 60;

							if (Device.RuntimePlatform == "Android")
							{
								optionSave.FontSize = sendFontSize;
							}

							optionSave.Text = "Senden";

							frmNoOpinion.IsEnabled = true;
							frmNoOpinion.BackgroundColor = (Color)Application.Current.Resources["MultiAnswerUnSelectedButtonColor"];
						}
					};
					frmOption.GestureRecognizers.Add(tapGestureRecognizer);

					optionsGrid.Children.Add(frmOption, columnIndex, rowIndex);
					columnIndex++;

					if (columnIndex == columnsCount)
					{
						columnIndex = 0;
						rowIndex++;
					}
				}

				// The options go into row 2 of the template. Row 1 holds the info text or a spacer
				// added below.
				mainGrid.Children.Add(optionsGrid, 0, 2);

				// Try storing selected options
				TapGestureRecognizer saveOptionsGestureRecognizer = new TapGestureRecognizer();
				saveOptionsGestureRecognizer.Tapped += async (sender, e) =>
				{
					// Guards against an empty selection. The send frame is also disabled then.
					if (selectedOptionsResult.Length > 0)
					{
						// Drops the trailing ';'. Example: "4;7;" becomes "4;7".
						selectedOptionsResult = selectedOptionsResult.Substring(0, selectedOptionsResult.Length - 1);
						await StoreSelectedOption(
							optionID: -1,
							optionValue: string.Empty,
							questionID: currentQuestion.ID,
							selectedOptions: selectedOptionsResult);
					}
				};
				frmSave.GestureRecognizers.Add(saveOptionsGestureRecognizer);

				// Try storing no opinion => no selected option IDs
				TapGestureRecognizer noOpinionGestureRecognizer = new TapGestureRecognizer();
				noOpinionGestureRecognizer.Tapped += async (sender, e) =>
				{
					await StoreSelectedOption(
						optionID: -1,
						optionValue: string.Empty,
						questionID: currentQuestion.ID,
						selectedOptions: "0");
				};
				frmNoOpinion.GestureRecognizers.Add(noOpinionGestureRecognizer);

				Grid lastRowGrid = new Grid
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.End,
					RowSpacing = 0
				};
				lastRowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				lastRowGrid.Opacity = 80;

				lastRowGrid.Children.Add(frmNoOpinion, 0, 0);
				lastRowGrid.Children.Add(frmSave, 1, 0);
				lastRowGrid.Margin = new Thickness(0, 0, 0, 5);

				scrollView.Content = mainGrid;

				Label lblPagination = new Label
				{
					StyleId = "PaginationLabel",
					Text = $"{currentPosition.ToString()}/{totalQuestions.ToString()}",
					TextColor = Color.Transparent,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					Margin = new Thickness(0, 0, 0, 20)
				};

				ProgressBar progressBar = new ProgressBar
				{
					Progress = progress,
					VerticalOptions = LayoutOptions.End,
					ProgressColor = (Color)Application.Current.Resources["AppAccentColor"],
					BackgroundColor = Color.Transparent
				};

				stackLayout.Children.Add(scrollView);
				stackLayout.Children.Add(lastRowGrid);
				stackLayout.Children.Add(lblPagination);
				// The progress bar is shown only once some progress exists.
				if (progress > 0)
				{
					stackLayout.Children.Add(progressBar);
				}

				if (!string.IsNullOrWhiteSpace(currentQuestion.InfoText))
				{
					ScrollView infoTextScroller = CreateInfoScroller(currentQuestion.InfoText);
					mainGrid.Children.Add(infoTextScroller, 0, 1);

					// The info scroller and the show/hide frames share cell (0,1) and are layered
					// in the order they are added.
					mainGrid.Children.Add(CreateShowInfotextFrame(), 0, 1);
					mainGrid.Children.Add(CreateHideInfotextFrame(), 0, 1);
				}
				else
				{
					mainGrid.Children.Add(new StackLayout
					{
						Margin = new Thickness(0, 50, 0, 0)
					}, 0, 1);
				}

			}
			else
			{
				General.TrackEvent("No options in local database found. Could not display options in editable multi options view.");
				// A null result signals to the caller that this question cannot be shown.
				stackLayout = null;
			}

			return stackLayout;
        }
    }
}
