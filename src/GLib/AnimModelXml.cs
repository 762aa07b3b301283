/*
 * Helpers for reading skeleton XML: shared element names and a reader for a vector stored as X and
 * Y attributes.
 */
namespace GLib
{
    public class AnimModelXML
    {
        public static readonly string KEYWORD_DEFAULT_OFFSET = "DefaultOffset";
		
		public static readonly string KEYWORD_DEFAULT_ROTATION = "DefaultRotation";
		
		/// <summary>
		/// Looks for the element below the reader, then among its following siblings. Returns the
		/// zero vector if neither search finds it.
		/// </summary>
		public static Vector2f readVector2f( string nodeName, System.Xml.XmlReader reader )
		{
			if (reader.ReadToDescendant( nodeName ))
			{
				Vector2f vector = new Vector2f( float.Parse(reader.GetAttribute( "X" ), System.Globalization.CultureInfo.InvariantCulture), float.Parse(reader.GetAttribute( "Y" ), System.Globalization.CultureInfo.InvariantCulture) );
				return vector;
			}
			else if (reader.ReadToNextSibling( nodeName ))
			{
				Vector2f vector = new Vector2f( float.Parse(reader.GetAttribute( "X" ), System.Globalization.CultureInfo.InvariantCulture), float.Parse(reader.GetAttribute( "Y" ), System.Globalization.CultureInfo.InvariantCulture) );
				return vector;
			}
			
			return Vector2f.ZERO_VECTOR;
		}
    }
}
