using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace HAUtility.WebServiceClient
{
	[Serializable()]
	[XmlTypeAttribute(AnonymousType = true)]
	[XmlRoot(Namespace="", IsNullable=false)]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.50330.1")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class HA
	{
		private long uIDField;
		
		private long typeField;
		
		private long parentUIDField;
		
		private string nameField;
		
		private string nameExtField;
		
		private string descriptionField;
		
		private string oIDField;
		
		private string addressField;
		
		private long portField;
		
		private static XmlSerializer serializer;
		
		public virtual string Serialize()
		{
			StreamReader streamReader = null;
			MemoryStream memoryStream = null;
			try
			{
				memoryStream = new MemoryStream();
				HA.Serializer.Serialize(memoryStream, this);
				memoryStream.Seek(0, SeekOrigin.Begin);
				streamReader = new StreamReader(memoryStream);
				return streamReader.ReadToEnd();
			}
			finally
			{
				if (streamReader != null)
				{
					streamReader.Dispose();
				}
				if (memoryStream != null)
				{
					memoryStream.Dispose();
				}
			}
		}
		public static bool Deserialize(string xml, out HA obj, out System.Exception exception)
		{
			exception = null;
			obj = null;
			try
			{
				obj = HA.Deserialize(xml);
				return true;
			}
			catch (System.Exception ex)
			{
				exception = ex;
			}
			return false;
		}
		public static bool Deserialize(string xml, out HA obj)
		{
			System.Exception ex;
			return HA.Deserialize(xml, out obj, out ex);
		}
		public static HA Deserialize(string xml)
		{
			StringReader stringReader = null;
			HA result;
			try
			{
				stringReader = new StringReader(xml);
				result = (HA)HA.Serializer.Deserialize(XmlReader.Create(stringReader));
			}
			finally
			{
				if (stringReader != null)
				{
					stringReader.Dispose();
				}
			}
			return result;
		}
		public virtual bool SaveToFile(string fileName, out System.Exception exception)
		{
			exception = null;
			try
			{
				this.SaveToFile(fileName);
				return true;
			}
			catch (System.Exception ex)
			{
				exception = ex;
			}
			return false;
		}
		public virtual void SaveToFile(string fileName)
		{
			StreamWriter streamWriter = null;
			try
			{
				string value = this.Serialize();
				FileInfo fileInfo = new FileInfo(fileName);
				streamWriter = fileInfo.CreateText();
				streamWriter.WriteLine(value);
				streamWriter.Dispose();
				streamWriter = null;
			}
			finally
			{
				if (streamWriter != null)
				{
					streamWriter.Dispose();
					streamWriter = null;
				}
			}
		}
		public static bool LoadFromFile(string fileName, out HA obj, out System.Exception exception)
		{
			exception = null;
			obj = null;
			try
			{
				obj = HA.LoadFromFile(fileName);
				return true;
			}
			catch (System.Exception ex)
			{
				exception = ex;
			}
			return false;
		}
		public static bool LoadFromFile(string fileName, out HA obj)
		{
			System.Exception ex;
			return HA.LoadFromFile(fileName, out obj, out ex);
		}
		public static HA LoadFromFile(string fileName)
		{
			FileStream fileStream = null;
			StreamReader streamReader = null;
			HA result;
			try
			{
				fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				streamReader = new StreamReader(fileStream);
				string xml = streamReader.ReadToEnd();
				streamReader.Dispose();
				streamReader = null;
				fileStream.Dispose();
				fileStream = null;
				result = HA.Deserialize(xml);
			}
			finally
			{
				if (streamReader != null)
				{
					streamReader.Dispose();
					streamReader = null;
				}
				if (fileStream != null)
				{
					fileStream.Dispose();
					fileStream = null;
				}
			}
			return result;
		}
		
		[XmlElement(Order=0)]
		public long UID
		{
			get
			{
				return this.uIDField;
			}
			set
			{
				this.uIDField = value;
			}
		}
		
		[XmlElement(Order=1)]
		public long Type
		{
			get
			{
				return this.typeField;
			}
			set
			{
				this.typeField = value;
			}
		}
		
		[XmlElement(Order=2)]
		public long ParentUID
		{
			get
			{
				return this.parentUIDField;
			}
			set
			{
				this.parentUIDField = value;
			}
		}
		
		[XmlElement(Order=3)]
		public string Name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}
		
		[XmlElement(Order=4)]
		public string NameExt
		{
			get
			{
				return this.nameExtField;
			}
			set
			{
				this.nameExtField = value;
			}
		}
		
		[XmlElement(Order=5)]
		public string Description
		{
			get
			{
				return this.descriptionField;
			}
			set
			{
				this.descriptionField = value;
			}
		}
		
		[XmlElement(Order=6)]
		public string OID
		{
			get
			{
				return this.oIDField;
			}
			set
			{
				this.oIDField = value;
			}
		}
		
		[XmlElement(Order=7)]
		public string Address
		{
			get
			{
				return this.addressField;
			}
			set
			{
				this.addressField = value;
			}
		}
		
		[XmlElement(Order=8)]
		public long Port
		{
			get
			{
				return this.portField;
			}
			set
			{
				this.portField = value;
			}
		}
		
		private static XmlSerializer Serializer
		{
			get
			{
				if (HA.serializer == null)
				{
					HA.serializer = new XmlSerializer(typeof(HA));
				}
				return HA.serializer;
			}
		}
	}
}
