// Stand-in for the UniRx library (old, own IObservable<T>): working replacement of the members this game calls.
using System;
using System.Collections.Generic;

namespace UniRx
{
	public interface IObserver<T>
	{
		void OnNext(T value);
		void OnError(Exception error);
		void OnCompleted();
	}

	public interface IObservable<T>
	{
		IDisposable Subscribe(IObserver<T> observer);
	}

	public interface IReadOnlyReactiveProperty<T> : IObservable<T>
	{
		T Value { get; }
	}

	public class AnonymousObserver<T> : IObserver<T>
	{
		Action<T> mOnNext;
		Action<Exception> mOnError;
		Action mOnCompleted;

		public AnonymousObserver(Action<T> onNext, Action<Exception> onError = null, Action onCompleted = null) {
			mOnNext = onNext;
			mOnError = onError;
			mOnCompleted = onCompleted;
		}

		public void OnNext(T value) { if (mOnNext != null) mOnNext(value); }

		public void OnError(Exception error) {
			if (mOnError == null) throw error;
			mOnError(error);
		}

		public void OnCompleted() { if (mOnCompleted != null) mOnCompleted(); }
	}

	public class AnonymousObservable<T> : IObservable<T>
	{
		Func<IObserver<T>, IDisposable> mSubscribe;

		public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) {
			mSubscribe = subscribe;
		}

		public IDisposable Subscribe(IObserver<T> observer) {
			// The observer is handed to the subscribe function as it is, so calls made after
			// OnError or OnCompleted still reach it; UniRx's Create wraps the observer and drops
			// such calls.
			return mSubscribe(observer) ?? Disposable.Empty;
		}
	}

	public static class Disposable
	{
		public static readonly IDisposable Empty = Create(() => {});

		public static IDisposable Create(Action dispose) {
			return new ActionDisposable(dispose);
		}

		class ActionDisposable : IDisposable
		{
			Action mDispose;
			public ActionDisposable(Action dispose) { mDispose = dispose; }
			public void Dispose() {
				var d = mDispose;
				mDispose = null;
				if (d != null) d();
			}
		}
	}

	public class CompositeDisposable : ICollection<IDisposable>, IDisposable
	{
		List<IDisposable> mItems = new List<IDisposable>();
		bool mDisposed;

		public int Count { get { return mItems.Count; } }
		public bool IsReadOnly { get { return false; } }

		/// <summary>
		/// A null item is not checked: it is stored, or fails with NullReferenceException at once
		/// when the collection is already disposed, while UniRx throws ArgumentNullException here.
		/// </summary>
		public void Add(IDisposable item) {
			if (mDisposed) {
				item.Dispose();
				return;
			}
			mItems.Add(item);
		}

		public bool Remove(IDisposable item) {
			if (!mItems.Remove(item)) return false;
			item.Dispose();
			return true;
		}

		// Disposes every item and empties the collection; it stays usable.
		public void Clear() {
			var items = mItems.ToArray();
			mItems.Clear();
			foreach (var d in items) d.Dispose();
		}

		public void Dispose() {
			mDisposed = true;
			Clear();
		}

		public bool Contains(IDisposable item) { return mItems.Contains(item); }
		public void CopyTo(IDisposable[] array, int arrayIndex) { mItems.CopyTo(array, arrayIndex); }
		public IEnumerator<IDisposable> GetEnumerator() { return mItems.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return mItems.GetEnumerator(); }
	}

	public static class DisposableExtensions
	{
		public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable {
			container.Add(disposable);
			return disposable;
		}
	}

	// The observer list shared by the subjects: notifies a snapshot, so observers may (un)subscribe while notified.
	public abstract class SubjectBase<T> : IObservable<T>, IObserver<T>
	{
		protected List<IObserver<T>> mObservers = new List<IObserver<T>>();
		protected bool mStopped;
		protected Exception mError;

		public virtual void OnNext(T value) {
			if (mStopped) return;
			foreach (var o in mObservers.ToArray()) o.OnNext(value);
		}

		public virtual void OnError(Exception error) {
			if (mStopped) return;
			mStopped = true;
			mError = error;
			var observers = mObservers.ToArray();
			mObservers.Clear();
			foreach (var o in observers) o.OnError(error);
		}

		public virtual void OnCompleted() {
			if (mStopped) return;
			mStopped = true;
			var observers = mObservers.ToArray();
			mObservers.Clear();
			foreach (var o in observers) o.OnCompleted();
		}

		public virtual IDisposable Subscribe(IObserver<T> observer) {
			if (mStopped) {
				if (mError != null) observer.OnError(mError);
				else observer.OnCompleted();
				return Disposable.Empty;
			}
			mObservers.Add(observer);
			return Disposable.Create(() => mObservers.Remove(observer));
		}
	}

	public class Subject<T> : SubjectBase<T>
	{
	}

	public class BehaviorSubject<T> : SubjectBase<T>
	{
		T mValue;

		public BehaviorSubject(T defaultValue) {
			mValue = defaultValue;
		}

		public T Value { get { return mValue; } }

		public override void OnNext(T value) {
			if (mStopped) return;
			mValue = value;
			base.OnNext(value);
		}

		public override IDisposable Subscribe(IObserver<T> observer) {
			if (mStopped) return base.Subscribe(observer);
			var d = base.Subscribe(observer);
			observer.OnNext(mValue);
			return d;
		}
	}

	// Keeps the last value; hands it on (then completion) when completed, also to later subscribers.
	public class AsyncSubject<T> : SubjectBase<T>
	{
		T mValue;
		bool mHasValue;

		public override void OnNext(T value) {
			if (mStopped) return;
			mValue = value;
			mHasValue = true;
		}

		public override void OnCompleted() {
			if (mStopped) return;
			foreach (var o in mObservers.ToArray()) {
				if (mHasValue) o.OnNext(mValue);
			}
			base.OnCompleted();
		}

		public override IDisposable Subscribe(IObserver<T> observer) {
			if (mStopped && mError == null && mHasValue) observer.OnNext(mValue);
			return base.Subscribe(observer);
		}
	}

	// Subscribers get the current value, then every change; setting an equal value notifies nobody.
	public class ReactiveProperty<T> : IReadOnlyReactiveProperty<T>
	{
		T mValue;
		Subject<T> mChanged = new Subject<T>();

		public ReactiveProperty() : this(default(T)) {
		}

		public ReactiveProperty(T initialValue) {
			mValue = initialValue;
		}

		public T Value {
			get { return mValue; }
			set {
				if (EqualityComparer<T>.Default.Equals(mValue, value)) return;
				SetValueAndForceNotify(value);
			}
		}

		public void SetValueAndForceNotify(T value) {
			mValue = value;
			mChanged.OnNext(value);
		}

		public IDisposable Subscribe(IObserver<T> observer) {
			var d = mChanged.Subscribe(observer);
			observer.OnNext(mValue);
			return d;
		}

	}

	public static class ReactivePropertyExtensions
	{
		// Only the changes after subscribing, not the current value.
		public static IObservable<T> SkipLatestValueOnSubscribe<T>(this IReadOnlyReactiveProperty<T> source) {
			return source.Skip(1);
		}
	}

	public static class ObservableExtensions
	{
		public static IDisposable Subscribe<T>(this IObservable<T> source) {
			return source.Subscribe(new AnonymousObserver<T>(null));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) {
			return source.Subscribe(new AnonymousObserver<T>(onNext));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) {
			return source.Subscribe(new AnonymousObserver<T>(onNext, onError));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) {
			return source.Subscribe(new AnonymousObserver<T>(onNext, null, onCompleted));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) {
			return source.Subscribe(new AnonymousObserver<T>(onNext, onError, onCompleted));
		}
	}

	public static class Observable
	{
		public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) {
			return new AnonymousObservable<T>(subscribe);
		}

		public static IObservable<T> Return<T>(T value) {
			return Create<T>(o => {
				o.OnNext(value);
				o.OnCompleted();
				return Disposable.Empty;
			});
		}

		public static IObservable<T> Empty<T>() {
			return Create<T>(o => {
				o.OnCompleted();
				return Disposable.Empty;
			});
		}

		public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) {
			// An exception thrown by selector escapes to whoever called the source's OnNext; UniRx
			// catches it and sends it to the downstream observer's OnError instead.
			return Create<TR>(o => source.Subscribe(new AnonymousObserver<T>(
				x => o.OnNext(selector(x)), o.OnError, o.OnCompleted)));
		}

		public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) {
			// The predicate is not guarded either, so its exception escapes here, where UniRx
			// passes it on as OnError.
			return Create<T>(o => source.Subscribe(new AnonymousObserver<T>(
				x => { if (predicate(x)) o.OnNext(x); }, o.OnError, o.OnCompleted)));
		}

		public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) {
			return Create<T>(o => {
				bool hasLast = false;
				T last = default(T);
				return source.Subscribe(new AnonymousObserver<T>(x => {
					if (hasLast && EqualityComparer<T>.Default.Equals(last, x)) return;
					hasLast = true;
					last = x;
					o.OnNext(x);
				}, o.OnError, o.OnCompleted));
			});
		}

		public static IObservable<T> Skip<T>(this IObservable<T> source, int count) {
			return Create<T>(o => {
				int left = count;
				return source.Subscribe(new AnonymousObserver<T>(x => {
					if (left > 0) { left--; return; }
					o.OnNext(x);
				}, o.OnError, o.OnCompleted));
			});
		}

		// The first value, then completion; the subscription to the source ends there.
		public static IObservable<T> First<T>(this IObservable<T> source) {
			return Create<T>(o => {
				bool done = false;
				IDisposable sub = null;
				sub = source.Subscribe(new AnonymousObserver<T>(x => {
					if (done) return;
					done = true;
					o.OnNext(x);
					o.OnCompleted();
					if (sub != null) sub.Dispose();
				}, o.OnError, () => {
					if (done) return;
					done = true;
					o.OnError(new InvalidOperationException("sequence is empty"));
				}));
				if (done) sub.Dispose();
				return sub;
			});
		}
	}
}
