namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Encapsulates a resource defined in a Dexterity System
	/// </summary>
	public interface IDexResource
	{
		string Name
		{
			get;
		}

		string QualifiedName
		{
			get;
		}

		/// <summary>
		/// Short, so identifiers above 32767 cannot be represented.
		/// </summary>
		short ResourceId
		{
			get;
		}

		DexResourceType ResourceType
		{
			get;
		}
	}
}
