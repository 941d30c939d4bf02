namespace ObveZa.UnitModels;


/// <summary>
/// A class representing a result that may or may not carry data, but tells you immediately
/// whether it contains data or errors.
/// </summary>
/// <remarks>
/// Be wary, indexing into Exception or Data without checking Success or Failure is likely to
/// result in runtime errors.
/// </remarks>

public class Result
{
    public bool Success { get; }
    public bool Failure => !Success;

    public Exception? Exception { get; }
    
    /// <summary>
    /// This static member is used to return a result for a void function. Using this variable
    /// instead of using new() eliminates the need to "new" a Result when you don't actually need
    /// one returned, and likely saves memory/performance. <see cref="Result.Ok"/>
    /// </summary>
    public static readonly Result Ok = new ();

    /// <summary>
    /// Being protected, this constructor makes Ok and the data-carrying Result&lt;T&gt; the only
    /// ways to create a success.
    /// </summary>
    protected Result()
    {
        Success = true;
        Exception = null;
    }

    public Result(Exception exception)
    {
        Success = false;
        Exception = exception;
    }
}

public class Result<T> : Result
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T _data;
    public T Data => _data;

    /// <summary>
    /// This implicitly calls the protected base constructor, so a data result is always a success,
    /// even when data is null.
    /// </summary>
    public Result(T data)
    {
        _data = data;
    }

    public Result(Exception exception)
        : base(exception)
    {
        // A failed result's Data is the type default, such as null or zero, and not a usable
        // value.
        _data = default;
    }

    /// <summary>
    /// This lets methods return a plain T where a Result&lt;T&gt; is expected, and the conversion
    /// always produces a success.
    /// </summary>
    public static implicit operator Result<T>(T data) => new (data);
}
