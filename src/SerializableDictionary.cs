using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WindowsWhere {
	
	/// <summary>
	/// Dictionary that the XmlSerializer writes and reads back as a list of items.
	/// </summary>
	
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable {
		
		/// <summary>
		/// No schema is provided.
		/// </summary>
		
		public XmlSchema GetSchema() {
			return null;
		}
		
		/// <summary>
		/// Read the items from the dictionary's element.
		/// </summary>
		
		public void ReadXml( XmlReader reader ) {
			XmlSerializer keySerializer = new XmlSerializer( typeof( TKey ) );
			XmlSerializer valueSerializer = new XmlSerializer( typeof( TValue ) );
			
			bool isEmpty = reader.IsEmptyElement;
			reader.Read();
			if( isEmpty ) {
				return;
			}
			
			while( reader.MoveToContent() != XmlNodeType.EndElement ) {
				reader.ReadStartElement( "item" );
				
				reader.ReadStartElement( "key" );
				TKey key = (TKey)keySerializer.Deserialize( reader );
				reader.ReadEndElement();
				
				reader.ReadStartElement( "value" );
				TValue value = (TValue)valueSerializer.Deserialize( reader );
				reader.ReadEndElement();
				
				this[key] = value;
				reader.ReadEndElement();
			}
			reader.ReadEndElement();
		}
		
		/// <summary>
		/// Write each item with its key and value.
		/// </summary>
		
		public void WriteXml( XmlWriter writer ) {
			XmlSerializer keySerializer = new XmlSerializer( typeof( TKey ) );
			XmlSerializer valueSerializer = new XmlSerializer( typeof( TValue ) );
			
			foreach( KeyValuePair<TKey, TValue> item in this ) {
				writer.WriteStartElement( "item" );
				
				writer.WriteStartElement( "key" );
				keySerializer.Serialize( writer, item.Key );
				writer.WriteEndElement();
				
				writer.WriteStartElement( "value" );
				valueSerializer.Serialize( writer, item.Value );
				writer.WriteEndElement();
				
				writer.WriteEndElement();
			}
		}
	}
}
