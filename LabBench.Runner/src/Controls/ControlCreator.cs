/*
 * Turns a test view model into the Windows Forms control that displays it. The static constructor
 * fills a lookup table once, pairing each supported view model type with a delegate that casts the
 * model and builds the matching control. Create finds the delegate by the model's runtime type and
 * invokes it, returning null when there is no entry.
 */
namespace LabBench.Runner.Controls;

using Meta.Survey;
using Psychophysics;
using Electrophysiology;
using Algometry;
using ViewModel;
using ViewModel.Tests.Meta.Survey;
using ViewModel.Tests.Psychophysics;
using ViewModel.Tests.Electrophysiology;
using ViewModel.Tests.Algometry;

using System.Collections.Generic;
using System.Windows.Forms;
using System;

public static class ControlCreator
{
    /// <summary>
    /// Receives the view model and returns the control built for it; each registered delegate
    /// assumes the model is of its key type.
    /// </summary>
    public delegate Control Creator(TestViewModel model);

    /// <summary>
    /// Keyed by exact runtime type; written only in the static constructor and only read
    /// afterwards.
    /// </summary>
    private static readonly Dictionary<Type, Creator> creators;

    static ControlCreator()
    {
        creators = new Dictionary<Type, Creator>();

        // Each entry's "as" cast cannot give null for a non-null model, because Create invokes a
        // delegate only when the model's type equals its key.
        creators.Add(typeof(SurveyViewModel), model => new SurveyControl(model as SurveyViewModel));
        creators.Add(typeof(ThresholdEstimationViewModel), model => new ThresholdEstimationControl(model as ThresholdEstimationViewModel));
        creators.Add(typeof(ColdPressorViewModel), model => new ColdPressorControl(model as ColdPressorViewModel));
        creators.Add(typeof(RegionOfInterestViewModel), model => new RegionOfInterrestControl(model as RegionOfInterestViewModel));
        creators.Add(typeof(StimulusResponseViewModel), model => new StimulusResponseControl(model as StimulusResponseViewModel));
        creators.Add(typeof(AlgometryStimulusResponseViewModel), model => new Algometry.AlgometryStimulusResponseControl(model as AlgometryStimulusResponseViewModel));
        creators.Add(typeof(AlgometryStimulusRatingViewModel), model => new Algometry.AlgometryStimulusRatingControl(model as AlgometryStimulusRatingViewModel));
        creators.Add(typeof(AlgometryConditionedPainViewModel), model => new Algometry.AlgometryConditionedPainControl(model as AlgometryConditionedPainViewModel));
        creators.Add(typeof(AlgometryConditionedPainRatingViewModel), model => new Algometry.AlgometryConditionedPainRatingControl(model as AlgometryConditionedPainRatingViewModel));
        creators.Add(typeof(AlgometryTemporalSummationViewModel), model => new Algometry.AlgometryTemporalSummationControl(model as AlgometryTemporalSummationViewModel));
        creators.Add(typeof(AlgometryStaticTemporalSummationViewModel), model => new Algometry.AlgometryStaticTemporalSummationControl(model as AlgometryStaticTemporalSummationViewModel));
        creators.Add(typeof(AlgometryStaticTemporalSummationRatingViewModel), model => new Algometry.AlgometryStaticTemporalSummationRatingControl(model as AlgometryStaticTemporalSummationRatingViewModel));
        creators.Add(typeof(AlgometryArbitraryTemporalSummationViewModel), model => new Algometry.AlgometryArbitraryTemporalSummationControl(model as AlgometryArbitraryTemporalSummationViewModel));
    }

    public static Control Create(TestViewModel model)
    {
        Control ctrl = null;
        // The match is exact, so a subclass of a registered type finds no entry and Create returns
        // null; a null model throws here when GetType is called.
        if (creators.ContainsKey(model.GetType()))
        {
            ctrl = creators[model.GetType()].Invoke(model);
        }

        return ctrl;
    }
}
