/*
 * Shares a boolean window state through a static Rx subject; ChangeState reaches only observers
 * already subscribed, because a plain Subject replays nothing.
 */
using System.Reactive.Subjects;

namespace Plugin.ZendeNix.App.Helpers
{
    public static class RxWindowStatus
    {
        public static ISubject<bool> ChangeStateSubject = new Subject<bool>();

        public static void ChangeState(bool state)
        {
            ChangeStateSubject.OnNext(state);
        }
    }
}
