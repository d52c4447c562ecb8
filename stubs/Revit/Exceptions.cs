// Stand-in for Revit's API: the exception types that the add-in catches.
namespace Autodesk.Revit.Exceptions;

public class ApplicationException : System.Exception
{
    public ApplicationException(string message) : base(message)
    {
    }
}

public class ArgumentException : ApplicationException
{
    public ArgumentException(string message) : base(message)
    {
    }
}
