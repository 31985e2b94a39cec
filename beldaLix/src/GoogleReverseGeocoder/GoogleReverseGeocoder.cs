using System.Runtime.Serialization;
namespace GoogleReverseGeocoder
{
	/// <summary>
	/// Property names double as the JSON field names because no DataMember Name is given, so
	/// renaming a property changes which field it binds to.
	/// </summary>
	[DataContract]
	public class GoogleGeoCodeResponse
	{
	    // the [DataMember] attribute lets us name the field the same as the Google JSON fields, then later change it to something else if we want
	    [DataMember]
	    public string status { get; set; }
	    [DataMember]
	    public results[] results { get; set; }
	}
	[DataContract]
	public class results
	{
	    [DataMember]
	    public string formatted_address { get; set; }
	    [DataMember]
	    public geometry geometry { get; set; }
	    [DataMember]
	    public string[] types { get; set; }
	    [DataMember]
	    public address_component[] address_components { get; set; }
	}
	[DataContract]
	public class geometry
	{
	    [DataMember]
	    public string location_type { get; set; }
	    [DataMember]
	    public location location { get; set; }
	}
	[DataContract]
	public class location
	{
	    /// <summary>
	    /// Coordinates stay strings here; callers parse them to numbers.
	    /// </summary>
	    [DataMember]
	    public string lat { get; set; }
	    [DataMember]
	    public string lng { get; set; }
	}
	[DataContract]
	public class address_component
	{
	    [DataMember]
	    public string long_name { get; set; }
	    [DataMember]
	    public string short_name { get; set; }
	    [DataMember]
	    public string[] types { get; set; }
	}
}
