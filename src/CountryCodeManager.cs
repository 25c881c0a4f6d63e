/*
 * Turns a geolocation JSON reply into a flag index for the player. The constructor that takes the
 * reply builds a table from two-letter country code to index, reads country_code from the JSON and
 * looks it up once. After that, GetFlag only returns the stored index, so the table is used during
 * construction alone. The parameterless constructor skips both the table and the lookup and gives
 * a fixed index.
 */
using UnityEngine;
using System.Collections.Generic;

public class CountryCodeManager
{
	/// <summary>
	/// Country code read from the reply; empty when built without one, and can be null after
	/// parsing.
	/// </summary>
	private string code;
	/// <summary>
	/// Index returned by GetFlag; it is set in a constructor and never changed afterwards.
	/// </summary>
	private int flag;

	/// <summary>
	/// Code-to-index table, filled only by the JSON constructor; the parameterless constructor
	/// leaves it null, and no method reads it after construction.
	/// </summary>
	private Dictionary<string, int> countryMap;

	/// <summary>
	/// Used when there is no reply to read: no lookup happens, and GetFlag always returns 55 for
	/// this instance.
	/// </summary>
	public CountryCodeManager()
	{
		this.code = string.Empty;
		this.flag = 55;
	}

	/// <summary>
	/// Expects a JSON object with a country_code string; JsonUtility ignores any other fields
	/// because JsonResponse declares only that one.
	/// </summary>
	public CountryCodeManager(string jsonResponse)
	{
		// The capacity argument only presizes storage, and the table still grows if more codes are
		// added. Keys use the default case-sensitive string comparer, so the reply must send
		// upper-case codes such as "US".
		this.countryMap = new Dictionary<string, int>(182);
		// Each Add must use a new code: Dictionary.Add throws ArgumentException on a repeated key,
		// which would abort the constructor. Index values are not checked for uniqueness or order.
		this.countryMap.Add("SR", 0);
		this.countryMap.Add("PE", 1);
		this.countryMap.Add("UY", 2);
		this.countryMap.Add("VE", 3);
		this.countryMap.Add("PY", 4);
		this.countryMap.Add("GY", 5);
		this.countryMap.Add("CO", 6);
		this.countryMap.Add("CL", 7);
		this.countryMap.Add("BR", 8);
		this.countryMap.Add("BO", 9);
		this.countryMap.Add("AR", 10);
		this.countryMap.Add("VU", 11);
		this.countryMap.Add("TV", 12);
		this.countryMap.Add("TO", 13);
		this.countryMap.Add("SB", 14);
		this.countryMap.Add("WS", 15);
		this.countryMap.Add("PG", 16);
		this.countryMap.Add("PW", 17);
		this.countryMap.Add("NZ", 18);
		this.countryMap.Add("NR", 19);
		this.countryMap.Add("FM", 20);
		this.countryMap.Add("MH", 21);
		this.countryMap.Add("KI", 22);
		this.countryMap.Add("FJ", 23);
		this.countryMap.Add("AU", 24);
		this.countryMap.Add("US", 25);
		this.countryMap.Add("TT", 26);
		this.countryMap.Add("VC", 27);
		this.countryMap.Add("LC", 28);
		this.countryMap.Add("KN", 29);
		this.countryMap.Add("NI", 30);
		this.countryMap.Add("MX", 31);
		this.countryMap.Add("JM", 32);
		this.countryMap.Add("HN", 33);
		this.countryMap.Add("EC", 34);
		this.countryMap.Add("GT", 35);
		this.countryMap.Add("GD", 36);
		this.countryMap.Add("SV", 37);
		this.countryMap.Add("DO", 38);
		this.countryMap.Add("DM", 39);
		this.countryMap.Add("CU", 40);
		this.countryMap.Add("TH", 41);
		this.countryMap.Add("CA", 42);
		this.countryMap.Add("BB", 44);
		this.countryMap.Add("BS", 45);
		this.countryMap.Add("AG", 46);
		this.countryMap.Add("VA", 47);
		this.countryMap.Add("GB", 48);
		this.countryMap.Add("UA", 49);
		this.countryMap.Add("CH", 50);
		this.countryMap.Add("SE", 51);
		this.countryMap.Add("ES", 52);
		this.countryMap.Add("SI", 53);
		this.countryMap.Add("SK", 54);
		this.countryMap.Add("RS", 55);
		this.countryMap.Add("SM", 56);
		this.countryMap.Add("RO", 57);
		this.countryMap.Add("PT", 58);
		this.countryMap.Add("PL", 59);
		this.countryMap.Add("NO", 60);
		this.countryMap.Add("NL", 61);
		this.countryMap.Add("ME", 62);
		this.countryMap.Add("MC", 63);
		this.countryMap.Add("MD", 64);
		this.countryMap.Add("MT", 65);
		this.countryMap.Add("MK", 66);
		this.countryMap.Add("LU", 67);
		this.countryMap.Add("LT", 68);
		this.countryMap.Add("LI", 69);
		this.countryMap.Add("LV", 70);
		this.countryMap.Add("IT", 71);
		this.countryMap.Add("IE", 72);
		this.countryMap.Add("IS", 73);
		this.countryMap.Add("HU", 74);
		this.countryMap.Add("GR", 75);
		this.countryMap.Add("DE", 76);
		this.countryMap.Add("GE", 77);
		this.countryMap.Add("FR", 78);
		this.countryMap.Add("FI", 79);
		this.countryMap.Add("DK", 80);
		this.countryMap.Add("CZ", 81);
		this.countryMap.Add("CY", 82);
		this.countryMap.Add("HR", 83);
		this.countryMap.Add("BG", 84);
		this.countryMap.Add("BA", 85);
		this.countryMap.Add("BE", 86);
		this.countryMap.Add("BY", 87);
		this.countryMap.Add("AZ", 88);
		this.countryMap.Add("AT", 89);
		this.countryMap.Add("AM", 90);
		this.countryMap.Add("AD", 91);
		this.countryMap.Add("AL", 92);
		this.countryMap.Add("YE", 93);
		this.countryMap.Add("VN", 94);
		this.countryMap.Add("UZ", 95);
		this.countryMap.Add("AE", 96);
		this.countryMap.Add("TM", 97);
		this.countryMap.Add("TR", 98);
		this.countryMap.Add("TN", 99);
		this.countryMap.Add("BD", 100);
		this.countryMap.Add("SY", 101);
		this.countryMap.Add("LK", 102);
		this.countryMap.Add("SG", 103);
		this.countryMap.Add("SA", 104);
		this.countryMap.Add("RU", 105);
		this.countryMap.Add("QA", 106);
		this.countryMap.Add("PH", 107);
		this.countryMap.Add("PK", 108);
		this.countryMap.Add("PA", 109);
		this.countryMap.Add("MN", 110);
		this.countryMap.Add("MV", 111);
		this.countryMap.Add("MY", 112);
		this.countryMap.Add("LB", 113);
		this.countryMap.Add("LA", 114);
		this.countryMap.Add("KG", 115);
		this.countryMap.Add("KW", 116);
		this.countryMap.Add("KR", 117);
		this.countryMap.Add("KP", 118);
		this.countryMap.Add("KZ", 119);
		this.countryMap.Add("JO", 120);
		this.countryMap.Add("JP", 121);
		this.countryMap.Add("IQ", 122);
		this.countryMap.Add("IR", 123);
		this.countryMap.Add("ID", 124);
		this.countryMap.Add("IN", 125);
		this.countryMap.Add("TL", 126);
		this.countryMap.Add("CN", 127);
		this.countryMap.Add("KH", 128);
		this.countryMap.Add("BN", 129);
		this.countryMap.Add("BT", 130);
		this.countryMap.Add("IL", 131);
		this.countryMap.Add("BH", 132);
		this.countryMap.Add("AF", 133);
		this.countryMap.Add("EG", 134);
		this.countryMap.Add("GQ", 135);
		this.countryMap.Add("DJ", 136);
		this.countryMap.Add("CG", 137);
		this.countryMap.Add("CD", 138);
		this.countryMap.Add("KM", 139);
		this.countryMap.Add("CF", 140);
		this.countryMap.Add("CV", 141);
		this.countryMap.Add("CM", 142);
		this.countryMap.Add("BI", 143);
		this.countryMap.Add("BF", 144);
		this.countryMap.Add("BW", 145);
		this.countryMap.Add("BJ", 146);
		this.countryMap.Add("AO", 147);
		this.countryMap.Add("DZ", 148);
		this.countryMap.Add("ZW", 149);
		this.countryMap.Add("ZM", 150);
		this.countryMap.Add("UG", 151);
		this.countryMap.Add("EH", 152);
		this.countryMap.Add("TG", 153);
		this.countryMap.Add("TZ", 154);
		this.countryMap.Add("SZ", 155);
		this.countryMap.Add("SD", 156);
		this.countryMap.Add("SS", 157);
		this.countryMap.Add("ZA", 158);
		this.countryMap.Add("SO", 159);
		this.countryMap.Add("SL", 160);
		this.countryMap.Add("SC", 161);
		this.countryMap.Add("SN", 162);
		this.countryMap.Add("ST", 163);
		this.countryMap.Add("RW", 164);
		this.countryMap.Add("NG", 165);
		this.countryMap.Add("NE", 166);
		this.countryMap.Add("NA", 167);
		this.countryMap.Add("MZ", 168);
		this.countryMap.Add("MA", 169);
		this.countryMap.Add("MU", 170);
		this.countryMap.Add("MR", 171);
		this.countryMap.Add("MW", 172);
		this.countryMap.Add("MG", 173);
		this.countryMap.Add("LY", 174);
		this.countryMap.Add("LR", 175);
		this.countryMap.Add("LS", 176);
		this.countryMap.Add("KE", 178);
		this.countryMap.Add("ML", 179);
		this.countryMap.Add("GW", 180);
		this.countryMap.Add("GH", 181);

		// Example: a reply of {"country_code":"US"} gives code "US", which is found in the table,
		// so flag becomes 25.
		this.code = JsonUtility.FromJson<JsonResponse>(jsonResponse).country_code;
		// Three outcomes: a null code gets the fixed index below, a known code gets its table
		// value, and a non-null code absent from the table leaves flag untouched by this
		// constructor.
		if (this.code != null)
		{
			// ContainsKey is checked first because the indexer throws KeyNotFoundException for a
			// missing code.
			if (this.countryMap.ContainsKey(this.code))
			{
				this.flag = this.countryMap[this.code];
			}
		} else {
			this.flag = 182; //alien flag;
		}
	}

	/// <summary>
	/// Returns the index chosen at construction, with no lookup on repeated calls.
	/// </summary>
	public int GetFlag () {
		return this.flag;
	}

	/// <summary>
	/// Shape that JsonUtility fills from the reply; the field name must match the JSON key exactly,
	/// or the field is not filled.
	/// </summary>
	public struct JsonResponse {
		public string country_code;
	}
}
