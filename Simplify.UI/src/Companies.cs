/*
 * Company records are kept as one JSON array in companies.dat, resolved against the process's
 * working directory. ReadCompanies returns the raw text, or an empty string when the file is
 * absent. ConvertToCompanies turns that text into a list and falls back to an empty list when
 * deserialization yields null. WriteCompanies replaces the whole file.
 */
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

public class Company
{
    public int Id { get; set; }
    public string Fiscal { get; set; }
    public string Name { get; set; }
    public string Filename { get; set; }
}

public static class CompanyExtensions
{
	public static string ConvertToJson(this List<Company> companies)
	{
        var serializer = new JavaScriptSerializer();
        return serializer.Serialize(companies);
    }

    public static List<Company> ConvertToCompanies(this string companies)
	{
        var serializer = new JavaScriptSerializer();
        var results = serializer.Deserialize<List<Company>>(companies);
        if (results == null) 
            results = new List<Company>();
		return results;
	}

    public static string ReadCompanies()
    {
        var path = "companies.dat";
        if (File.Exists(path))
        {
            return File.ReadAllText(path);
        }
        return "";
    }

    public static void WriteCompanies(this string data)
    {
        var path = "companies.dat";
        File.WriteAllText(path, data);
    }
}
