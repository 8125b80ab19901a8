/// <summary>
/// A source handing out a resettable cursor over objects, and a disposable continuation.
/// </summary>
internal interface IStateful {
    IAwaiterState GetEnumerator();
}

internal interface IAwaiterState {
    bool MoveNext();
    object GetCurrent();
    void Reset();
}

internal interface IContinuation {
    void Dispose();
}
