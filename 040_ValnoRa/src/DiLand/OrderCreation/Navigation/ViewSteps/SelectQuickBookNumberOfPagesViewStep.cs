/*
 * Offers page counts for a quick book based on how many selected photos belong to the current
 * order line, and stores the chosen count in QuickBookNumberOfPages. AddOptions takes the
 * product's candidate counts and narrows them to one count in Auto mode. Otherwise it keeps a
 * sorted set of counts near whole photos-per-page ratios. Each option is labelled with a page
 * total adjusted for cover and double pages. The step is hidden when the quick book theme names a
 * model.
 */
using System;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectQuickBookNumberOfPagesViewStep : SelectOptionViewStep
    {
        public SelectQuickBookNumberOfPagesViewStep()
        {
            Title = "S_Views_SelectQuickBookNumberOfPages_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            var product = ViewNavigator.ViewState.Product as QuickBookProduct;
            var state = ViewNavigator.ViewState;
            // Only photos tagged with the current order line's guid are counted, so selections for
            // other lines do not affect the offered pages.
            var numberOfPhotos = state.PhotoLoader.GetSelectedItems().Where(x => x.CurrentOrderLineGuid == state.CurrentOrderLineGuid).Count();
            var numberOfPagesList = product.GetQuickBookPages(numberOfPhotos);
            var set = new System.Collections.Generic.HashSet<int>();
            if (numberOfPagesList.Count > 0)
            {
                if (product.NumberOfPagesMode == QuickBookNumberOfPagesMode.Auto)
                {
                    // In Auto mode the single offered count is the one closest to 2.5 photos
                    // per page, e.g. 20 photos with candidates 4, 8 and 12 picks 8, since 20/8 =
                    // 2.5.
                    int numberOfPages = numberOfPagesList.OrderBy(pp => Math.Abs((double)numberOfPhotos / pp - 2.5)).First();
                    numberOfPagesList.Clear();
                    numberOfPagesList.Add(numberOfPages);
                }
                else
                {
                    // First, compute different numberOfPages for different numberOfPhotosPerPage:
                    var sourceList = new System.Collections.Generic.List<int>();
                    sourceList.Add(numberOfPagesList.First()); // Add the minimum

                    // For each photos-per-page value from 1 to the maximum, this picks the
                    // candidate whose ratio is nearest, and ties go to the earlier candidate.
                    // Example: 20 photos, candidates 4, 8, 12, 16 and 20, and a maximum of 3 give
                    // 20, 12 and 8. With the two ends added, the list becomes 4, 8, 12, 20.
                    for (int photosPerPage = 1; photosPerPage <= product.ComputedMaxNumberOfPhotosPerPage; photosPerPage++)
                    {
                        sourceList.Add(numberOfPagesList.OrderBy(pp => Math.Abs((double)numberOfPhotos / pp - photosPerPage)).First());
                    }

                    sourceList.Add(numberOfPagesList.Last()); // Add the maximum

                    // Then, remove duplicates and sort
                    numberOfPagesList.Clear();
                    numberOfPagesList.AddRange(sourceList.Distinct().OrderBy(pp => pp));
                }

                foreach (var numberOfPages in numberOfPagesList.Distinct())
                {
                    // Integer division, used only to pick the icon: 20 photos on 8 pages gives 2,
                    // and the icon index is capped at 4.
                    var photosPerPage = numberOfPhotos / numberOfPages;
                    set.Add(numberOfPages);

                    // The label shows viewPages while the option keeps numberOfPages, so the
                    // stored value is the raw count, not the displayed one.
                    var viewPages = numberOfPages;

                    if (product.HasCoverPage)
                    {
                        if (DiLandApp.Core.SystemSettings.IsBramerenLab)
                        {
                            // For IsBramerenLab the result depends only on the internal pages.
                            // Single internal pages add 2 and double ones give twice the count
                            // minus 2, so 10 becomes 12 or 18.
                            if (!product.IsCoverPageDouble && !product.IsInternalPageDouble)
                            {
                                viewPages = numberOfPages + 2;
                            }
                            else if (product.IsCoverPageDouble && product.IsInternalPageDouble)
                            {
                                viewPages = numberOfPages * 2 - 2;
                            }
                            else if (product.IsCoverPageDouble && !product.IsInternalPageDouble)
                            {
                                viewPages = numberOfPages + 2;
                            }
                            else if (!product.IsCoverPageDouble && product.IsInternalPageDouble)
                            {
                                viewPages = numberOfPages * 2 - 2;
                            }
                        }
                        else
                        {
                            if (!product.IsCoverPageDouble && !product.IsInternalPageDouble)
                            {
                                // Other systems halve single cover and internal pages and add one,
                                // so 10 shows as 6. Other cover combinations keep the raw count.
                                viewPages = numberOfPages / 2 + 1;
                            }
                        }
                    }
                    else if (product.IsInternalPageDouble)
                    {
                        // With no cover page and double internal pages, 10 shows as 20.
                        viewPages = numberOfPages * 2;
                    }

                    var optionText = state.LocManager.GetString("S_Views_SelectQuickBookNumberOfPage_Pages", viewPages);

                    var ctx = new ButtonContentContext(optionText)
                    {
                        Icon = GetImageHelper.GetImage("QuickBookNumberOfPages", string.Format("{0}.png", Math.Min(photosPerPage, 4)))
                    };
                    var option = new Option(ctx, numberOfPages);
                    add(option);
                }
            }
            else
            {
                // With no candidate counts, a single unlabelled option carrying -1 is offered, and
                // SelectOption stores that value as it is.
                var ctx = new ButtonContentContext(string.Empty);
                var option = new Option(ctx, -1);
                add(option);
            }
        }

        protected override bool Display()
        {
            var state = ViewNavigator.ViewState;
            if (state.QuickBookTheme != null && StringUtils.HasContent(state.QuickBookTheme.Model))
            {
                return false;
            }

            return ViewNavigator.ViewState.Product is QuickBookProduct;
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.QuickBookNumberOfPages = (int)argument;
            ViewNavigator.ActivateNextView();
        }
    }
}
