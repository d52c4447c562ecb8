// Stand-in for Revit's API: a document warning, posted by the host through Document.PostFailure.
namespace Autodesk.Revit.DB;

/// <summary>
/// Revit's enum also has None, Error and DocumentCorruption.
/// </summary>
public enum FailureSeverity
{
    Warning
}

public sealed class FailureDefinitionId
{
    public FailureDefinitionId(Guid guid) => Guid = guid;

    public Guid Guid { get; }
}

public sealed class FailureMessage
{
    private readonly FailureDefinitionId _definitionId;
    private readonly string _description;
    private ICollection<ElementId> _failing = new List<ElementId>();
    private ICollection<ElementId> _additional = new List<ElementId>();

    /// <summary>
    /// Revit's constructor takes only the id; its text comes from the registered definition.
    /// </summary>
    public FailureMessage(FailureDefinitionId definitionId, string description)
    {
        _definitionId = definitionId;
        _description = description;
    }

    public FailureDefinitionId GetFailureDefinitionId() => _definitionId;

    public string GetDescriptionText() => _description;

    /// <summary>A document's posted messages are its warnings.</summary>
    public FailureSeverity GetSeverity() => FailureSeverity.Warning;

    public ICollection<ElementId> GetFailingElements() => _failing.ToList();

    public ICollection<ElementId> GetAdditionalElements() => _additional.ToList();

    public FailureMessage SetFailingElements(ICollection<ElementId> ids)
    {
        _failing = ids.ToList();
        return this;
    }

    public FailureMessage SetAdditionalElements(ICollection<ElementId> ids)
    {
        _additional = ids.ToList();
        return this;
    }
}
