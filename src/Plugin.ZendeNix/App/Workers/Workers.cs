/*
 * Pushes an empty CompositeDisposable onto the shared subscription stack that Main.Run also fills.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace Plugin.ZendeNix.App.Workers
{
    public static class Workers
    {
        public static void Initialize(Stack<IDisposable> subscriptions)
        {
            subscriptions.Push(new CompositeDisposable());
        }
    }
}
