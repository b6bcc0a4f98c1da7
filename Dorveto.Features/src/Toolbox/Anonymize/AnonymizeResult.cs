using System.Linq;

namespace Dorveto.Features.Toolbox.Anonymize;

/// <summary>
/// The outcome of <see cref="Anonymizer.Anonymize"/>: the combined, anonymized text
/// (inputs separated by a <c>=== label ===</c> header line) and the populated
/// substitution map for de-anonymising a reply.
/// </summary>
public sealed record AnonymizeResult(string Text, AnonymizationMap Map)
{
	/// <summary>Number of mappings in a category — convenient for a status line.</summary>
	public int Count(AnonCategory c) => Map.Entries.Count(e => e.Category == c);
}
