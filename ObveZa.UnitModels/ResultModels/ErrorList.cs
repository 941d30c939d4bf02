namespace ObveZa.UnitModels.ResultModels;

using System.Collections;

/// <summary>
/// A utility containing a list of Result errors. Doesn't hold non-error results.
/// </summary>
/// <remarks>
/// Holding successful results will pollute the error list with dud results.
/// </remarks>
public class ErrorList : IEnumerable<Result>
{
    public List<Result> Errors { get; private set; } = new();
    
    public bool HasErrors => Errors.Any();

    public void AddResultIfError(Result result)
    {
        // Successful results are dropped so that HasErrors reflects failures only.
        if (result.Failure)
        {
            Errors.Add(result);
        }
    }

    public void AddException(Exception exception)
    {
        Errors.Add(new Result(exception));
    }

    public void AddErrorList(ErrorList errorList)
    {
        // This builds a new list, so a reference taken earlier from Errors does not see the merged
        // entries.
        Errors = Errors.Concat(errorList.Errors).ToList();
    }

    public IEnumerator<Result> GetEnumerator() => Errors.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
