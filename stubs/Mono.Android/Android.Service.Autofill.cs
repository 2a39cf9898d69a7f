// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: the autofill service API. The device program plays the system: it builds a
// FillRequest around another app's AssistStructure, calls OnFillRequest with a FillCallback and
// reads the FillResponse given to it: the datasets, each with its presentation, its values per
// AutofillId and the IntentSender that authenticates it.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App.Assist;
using Android.Content;
using Android.OS;
using Android.Views.Autofill;
using Android.Widget;

namespace Android.Service.Autofill
{
    public abstract class AutofillService : Android.App.Service
    {
        public abstract void OnFillRequest(FillRequest request, CancellationSignal cancellationSignal, FillCallback callback);

        public abstract void OnSaveRequest(SaveRequest request, SaveCallback callback);
    }

    public sealed class FillRequest : Java.Lang.Object
    {
        public FillRequest(params FillContext[] fillContexts)
        {
            FillContexts = fillContexts;
        }

        public IList<FillContext> FillContexts { get; }
    }

    public sealed class FillContext : Java.Lang.Object
    {
        public FillContext(AssistStructure structure)
        {
            Structure = structure;
        }

        public AssistStructure Structure { get; }
    }

    /// <summary>Records the answer to a fill request.</summary>
    public sealed class FillCallback : Java.Lang.Object
    {
        readonly TaskCompletionSource<FillResponse> answered = new TaskCompletionSource<FillResponse>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>Stand-in: whether OnSuccess was called.</summary>
        public bool HasResponded => answered.Task.IsCompleted;

        /// <summary>Stand-in: the response given to OnSuccess (null: nothing to fill).</summary>
        public FillResponse Response => HasResponded ? answered.Task.Result : null;

        /// <summary>Stand-in: completes with the response when OnSuccess is called (a service may never call it).</summary>
        public Task<FillResponse> Answered => answered.Task;

        public void OnSuccess(FillResponse response) => answered.TrySetResult(response);
    }

    public sealed class FillResponse : Java.Lang.Object
    {
        FillResponse(List<Dataset> datasets)
        {
            Datasets = datasets;
        }

        /// <summary>Stand-in: the datasets, in the order added.</summary>
        public IReadOnlyList<Dataset> Datasets { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly List<Dataset> datasets = new List<Dataset>();

            public Builder AddDataset(Dataset dataset)
            {
                lock (datasets)
                    datasets.Add(dataset);
                return this;
            }

            public FillResponse Build()
            {
                lock (datasets)
                    return new FillResponse(new List<Dataset>(datasets));
            }
        }
    }

    public sealed class Dataset : Java.Lang.Object, IParcelable
    {
        Dataset(RemoteViews presentation, Dictionary<AutofillId, AutofillValue> values, IntentSender authentication)
        {
            Presentation = presentation;
            Values = values;
            Authentication = authentication;
        }

        /// <summary>Stand-in: how the dataset is shown in the list of suggestions.</summary>
        public RemoteViews Presentation { get; }

        /// <summary>Stand-in: the value for each field, in the order set.</summary>
        public IReadOnlyDictionary<AutofillId, AutofillValue> Values { get; }

        /// <summary>Stand-in: when set, choosing the dataset starts this sender's intent instead of filling.</summary>
        public IntentSender Authentication { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly RemoteViews presentation;
            readonly Dictionary<AutofillId, AutofillValue> values = new Dictionary<AutofillId, AutofillValue>();
            IntentSender authentication;

            public Builder(RemoteViews presentation)
            {
                this.presentation = presentation;
            }

            public Builder SetValue(AutofillId id, AutofillValue value)
            {
                values[id ?? throw new Java.Lang.NullPointerException("id cannot be null")] = value;
                return this;
            }

            public Builder SetAuthentication(IntentSender authentication)
            {
                this.authentication = authentication;
                return this;
            }

            public Dataset Build() => values.Count > 0
                ? new Dataset(presentation, values, authentication)
                : throw new Java.Lang.IllegalStateException("at least one value must be set");
        }
    }

    public sealed class SaveRequest : Java.Lang.Object
    {
    }

    public sealed class SaveCallback : Java.Lang.Object
    {
    }
}
