/*
 * The data that ResourceManager's eDataLoaded event hands to its handlers.
 */
namespace AssemblyCSharp
{
	public class DataStructure
	{
	}
}
