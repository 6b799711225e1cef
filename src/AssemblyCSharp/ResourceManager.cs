/*
 * Declares an event whose handlers receive a loaded DataStructure.
 */
using UnityEngine;


namespace AssemblyCSharp
{
	public class ResourceManager{
		
		public event DataLoaded eDataLoaded;

		public delegate void DataLoaded(DataStructure loadedData);	
	}
}
