/*
 * Holds a name, an object type and an optional parent link, so instances can form a chain that
 * ends at an object whose Parent is null.
 */
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.Export
{
	public class AutoExportObject
	{
		public AutoExportObject(string strName, ObjectType eObjectType) :
			this(strName, eObjectType, null)
		{ }

		public AutoExportObject(string strName, ObjectType eObjectType, AutoExportObject objParent)
		{
			Name = strName;
			ObjectType = eObjectType;
			Parent = objParent;
		}

		public readonly AutoExportObject Parent;
		public string Name = "";
		public readonly ObjectType ObjectType = CommonData.ObjectType.Log;
	}
}
