// Stand-in for UniRx.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public partial struct Unit
    {
        public static readonly Unit Default = default;
    }

    public partial class Subject<T> : IObservable<T>, IObserver<T>
    {
        private readonly List<IObserver<T>> observers = new();

        public void OnNext(T value) { foreach (var observer in observers.ToArray()) observer.OnNext(value); }
        public void OnError(Exception error) { foreach (var observer in observers.ToArray()) observer.OnError(error); }
        /// <summary>
        /// Unlike UniRx, completing or failing does not close this subject: later OnNext calls
        /// still reach the observers, and later subscribers are not told that it finished.
        /// </summary>
        public void OnCompleted() { foreach (var observer in observers.ToArray()) observer.OnCompleted(); }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observers.Add(observer);
            return new Disposable(() => observers.Remove(observer));
        }
    }

    public partial class CompositeDisposable : IDisposable
    {
        private readonly List<IDisposable> items = new();

        public void Add(IDisposable item) => items.Add(item);

        public void Dispose()
        {
            foreach (var item in items) item.Dispose();
            items.Clear();
        }
    }

    public partial class Disposable : IDisposable
    {
        private Action dispose;

        public Disposable(Action dispose) { this.dispose = dispose; }

        public void Dispose()
        {
            dispose?.Invoke();
            dispose = null;
        }
    }

    public static partial class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(new ActionObserver<T>(onNext));
    }

    public partial class ActionObserver<T> : IObserver<T>
    {
        private readonly Action<T> onNext;

        public ActionObserver(Action<T> onNext) { this.onNext = onNext; }

        public void OnNext(T value) => onNext(value);
        public void OnError(Exception error) => throw error;
        public void OnCompleted() { }
    }
}
