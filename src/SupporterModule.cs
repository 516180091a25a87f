/*
 * Gives each supporter object a name and matching gender from a fixed list and inserts them into
 * localized title and text. On first start it counts how many supporter modules already use each
 * name, then draws randomly among unused names, or among the least used once every name is taken.
 * The choice is saved and restored, so a loaded object keeps its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class SupporterModule : Module
{
	public string titleCode;
	public string textCode;

	private string supporterName;
	private Gender supporterGender;

	private readonly List<Pair<string, Gender>> goldSupporters = new List<Pair<string, Gender>>
	{
		new Pair<string, Gender>("Alderwyn", Gender.Male),
		new Pair<string, Gender>("Brannock", Gender.Male),
		new Pair<string, Gender>("Celessa", Gender.Female),
		new Pair<string, Gender>("Dorvane", Gender.Male),
		new Pair<string, Gender>("Elowen", Gender.Female),
		new Pair<string, Gender>("Fenwick", Gender.Male),
		new Pair<string, Gender>("Garrow", Gender.Male),
		new Pair<string, Gender>("Hesper", Gender.Female),
		new Pair<string, Gender>("Ivor Hale", Gender.Male),
		new Pair<string, Gender>("Junara", Gender.Female),
		new Pair<string, Gender>("Kestrel Moss", Gender.Male),
		new Pair<string, Gender>("Lorcan", Gender.Male),
	};


	public override void Start()
	{
		base.Start();

		// A name that is already set, such as one restored by InitWithModuleSerializable, skips
		// the selection.
		if(supporterName == null)
		{
			// Maps each name in use to the number of modules carrying it.
			Dictionary<string, int> occupiedNames = new Dictionary<string, int>();
			foreach(SupporterModule module in FurnitureFactory.GetModules<SupporterModule>())
			{
				if(module.supporterName != null)
				{
					if(!occupiedNames.ContainsKey(module.supporterName))
						occupiedNames[module.supporterName] = 1;
					else
						occupiedNames[module.supporterName]++;
				}
			}
			Pair<string, Gender> result;
			// Example: with 5 of the 12 names in use, one of the 7 unused is drawn; with all 12 in
			// use twice or three times, only names used twice qualify.
			if(occupiedNames.Count() < goldSupporters.Count)
			{
				result = goldSupporters.Where(x =>
					!occupiedNames.ContainsKey(x.first)).RandomElement();
			}
			else
			{
				int leastNames = occupiedNames.Min(x => x.Value);
				result = goldSupporters.Where(x =>
					occupiedNames[x.first] == leastNames).RandomElement();

			}
			supporterName = result.first;
			supporterGender = result.second;
		}
	}


	public string GetDisplayTitle()
	{
		// Gender selects the localized variant, and the 'supporter' placeholder receives the name.
		return Helper.SubstituteText(Localization.GetText(titleCode, supporterGender),
			new Pair<string, string>("supporter", supporterName));
	}

	public string GetCustomText()
	{
		return Helper.SubstituteText(Localization.GetText(textCode, supporterGender),
			new Pair<string, string>("supporter", supporterName));
	}


	public override Module.Serializable GetModuleSerializable()
	{
		var s = new Serializable();
		s.name = name;
		s.supporterName = supporterName;
		s.supporterGender = supporterGender;
		return s;
	}

	public override void InitWithModuleSerializable(Module.Serializable serial)
	{
		if(!(serial is Serializable))
			return;
		Serializable m = (Serializable)serial;

		supporterName = m.supporterName;
		supporterGender = m.supporterGender;
	}

	[Serializable]
	public class Serializable : Module.Serializable
	{
		public string supporterName;
		public Gender supporterGender;
	}
}
