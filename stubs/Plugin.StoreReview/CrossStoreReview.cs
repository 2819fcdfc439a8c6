// Stand-in for the package Plugin.StoreReview (no registry serves it): the request for an in-app review,
// which a phone's store would show, is put on the host's console.
using System;
using Plugin.StoreReview.Abstractions;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new ConsoleStoreReview();
    }

    internal class ConsoleStoreReview : IStoreReview
    {
        public void RequestReview() => Console.Out.WriteLine("[store-review] Bewertung der App im Store angefragt");
    }
}

namespace Plugin.StoreReview.Abstractions
{
    public interface IStoreReview
    {
        void RequestReview();
    }
}
