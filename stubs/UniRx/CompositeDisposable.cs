// Stand-in for UniRx: the files import the namespace but use nothing in it, so only CompositeDisposable (disposes what it holds) stands here.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public sealed class CompositeDisposable : IDisposable
    {
        readonly List<IDisposable> items = new List<IDisposable>();

        public void Add(IDisposable item) => items.Add(item);

        public void Dispose()
        {
            foreach (var item in items)
                item.Dispose();
            items.Clear();
        }
    }
}
