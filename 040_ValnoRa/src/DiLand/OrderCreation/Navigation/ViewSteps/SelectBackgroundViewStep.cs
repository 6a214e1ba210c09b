/*
 * Offers background choices from the first usable presentation category and stores the pick as
 * ProductBackground. EnumCategories yields candidate categories in priority order, and
 * GetPresentationCategory keeps the first one that is non-null and valid. Display and AddOptions
 * both use that lookup, and every true result of Display requires a category, so the step never
 * shows with nothing to list. Display also hides the step for products without quick book theme
 * support, for themes that set a model or an SL theme, in images-as-backgrounds mode, and
 * depending on ID photo card graphics and whether this instance runs before photo selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectBackgroundViewStep : SelectOptionViewStep
    {
        public SelectBackgroundViewStep()
        {
            Title = "S_Views_SelectBackground_Title";
            // Defaults to the before-photos position, and subclasses inherit this default. Display
            // compares this value with the theme's SelectIDPhotoCardGraphicBeforePhotos, so one
            // class can serve either position in the flow.
            IsBeforePhotoSelection = true;
        }

        public bool IsBeforePhotoSelection
        {
            get;
            set;
        }

        protected override void AddOptions(Action<Option> add)
        {
            var background = GetPresentationCategory();
            AddOptionsFromPresentationCategory(add, background);
        }

        protected override bool Display()
        {
            var state = ViewNavigator.ViewState;
            if (state.Product != null && !state.Product.SupportsQuickBookThemes)
            {
                return false;
            }
            if (state.QuickBookTheme != null && Base.StringUtils.HasContent(state.QuickBookTheme.Model))
            {
                return false;
            }
            if (state.UseImagesAsBackgrounds)
            {
                return false;
            }

            var theme = state.QuickBookTheme;
            if (theme != null)
            {
                if (StringUtils.HasContent(theme.SLTheme))
                {
                    return false;
                }

                // When a graphic is already chosen, only the instance whose position matches the
                // theme's setting may show. If that graphic does not support background selection,
                // the checks below still apply.
                if (state.IDPhotoCardGraphic != null)
                {
                    if (theme.SelectIDPhotoCardGraphicBeforePhotos != IsBeforePhotoSelection)
                    {
                        return false;
                    }

                    if (state.IDPhotoCardGraphic.SupportsBackgroundSelection())
                    {
                        return GetPresentationCategory() != null;
                    }
                }

                // With no chosen graphic, the step shows when at least one child graphic supports
                // background selection and a category exists. The first supporting child ends the
                // loop, and if no child supports it the step is hidden.
                if (theme.HasIDPhotoCardGraphics && theme.IDPhotoCardGraphicPresentationCategory != null)
                {
                    foreach (IDPhotoCardGraphic idphotocardgraphic in theme.IDPhotoCardGraphicPresentationCategory.GetAllChildrenByType<IDPhotoCardGraphic>(false))
                    {
                        if (idphotocardgraphic.SupportsBackgroundSelection())
                        {
                            var first = GetPresentationCategory();
                            return first != null;
                        }
                    }
                    return false;
                }

                if (theme.BackgroundMode == QuickBookThemeBackgroundMode.UseOneBackground && theme.HasBackgrounds)
                {
                    return false;
                }
            }

            // With no theme, or with a theme that passed every check above, only the before-photos
            // instance can show.
            if (!IsBeforePhotoSelection)
            {
                return false;
            }

            return GetPresentationCategory() != null;
        }

        protected virtual IEnumerable<PresentationCategory> EnumCategories()
        {
            var state = ViewNavigator.ViewState;
            var settings = Settings.GetSettings(state.UnitOfWork);
            if (state.QuickBookTheme != null)
            {
                yield return state.QuickBookTheme.BackgroundPresentationCategory;
            }
            if (state.Product != null)
            {
                yield return state.Product.BackgroundPresentationCategory;
            }
            // Default and system categories are offered only when there is a product and no
            // LanrenexFlexyTheme. Even then the product must support the flexy layout mode or
            // default backgrounds; otherwise the yield break ends the enumeration here.
            if (state.LanrenexFlexyTheme == null && state.Product != null)
            {
                if (!state.Product.SupportsDalvoVikFlexyLayoutMode && !state.Product.SupportsDefaultBackgrounds)
                {
                    yield break;
                }
                yield return settings.DefaultBackgroundPresentationCategory;
                yield return settings.SystemBackgroundPresentationCategory;
            }

            yield break;
        }

        protected override void SelectOption(object argument)
        {
            // An argument that is not a ProductBackground is stored as null.
            ViewNavigator.ViewState.ProductBackground = argument as ProductBackground;
            ViewNavigator.ActivateNextView();
        }

        private PresentationCategory GetPresentationCategory()
        {
            return (from category in EnumCategories()
                    where category != null && category.IsValidPresentationCategory()
                    select category).FirstOrDefault<PresentationCategory>();
        }
    }
}
