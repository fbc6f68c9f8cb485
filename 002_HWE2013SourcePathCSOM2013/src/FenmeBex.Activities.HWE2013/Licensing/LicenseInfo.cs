/*
 * Derives a license state from a list of keys and an installation time. The MD5 hash of each key
 * is looked up in the signed .bin resources that Bin loads, and the matching bin's KeysType gives
 * the key's kind or seat number. CountLicenses folds the distinct valid keys into a flag-based
 * LicenseType and a Count. The State, LicenseSummary, Violation and TrialDaysLeft properties
 * combine these with the days since installation and, for Server, the farm's deployed server
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;
using FenmeBex.Activities.HWE2013.Features.HWE2013;
using System.Reflection;
using System.Xml.Serialization;

namespace FenmeBex.Activities.HWE2013.Licensing
{
	/// <summary>
	/// Each value is its own bit, so key kinds can be ORed together; None is bit 1 and is removed
	/// by XOR after counting.
	/// </summary>
	public enum LicenseType
	{
		None = 1,
		Trial = 1 << 1,
		Limited = 1 << 2,
		People = 1 << 3,
		Server = 1 << 4,
		Multiple = 1 << 5,
	}
	public enum LicenseSummary
	{
		Trial, //Полная Trial версия
		Licensed, //Есть активная лицензия
		Violation //Найдено нарушение
	}

	public enum State
	{
		Expired,   //Все истекло (можно запускать)
		Trial, //В данный момент trial
		Unlicensed, //the admin page asks for it; no rule gives it
		Licensed //Полностью лицензировано
	}

	[Serializable]
	public class LicenseInfo
	{
		protected static bool _testMode;
		const int trialPeriodLength = 30;
		[XmlIgnore]
		public LicenseType Type
		{
			get
			{
				if (!counted) CountLicenses();
				return type;

			}
		}
		[XmlIgnore]
		public State State
		{
			get
			{
				// Limited, People and Multiple fall to the default branch and report Expired;
				// Server counts as licensed only while deployed servers do not exceed Count, and
				// otherwise it follows the trial clock.
				switch (Type)
				{
					case LicenseType.None:
					case LicenseType.Trial:
						if (TrialIsExpired)
							return State.Expired;
						else
							return State.Trial;
					case LicenseType.Server:
						if (DeployedServersCount > Count)
						{
							if (TrialIsExpired)
								return State.Expired;
							else
								return State.Trial;
						}
						return State.Licensed;
					default:
						return State.Expired;
				}
			}
		}
		[XmlIgnore]
		public LicenseSummary LicenseSummary
		{
			get
			{
				switch (Type)
				{
					case LicenseType.None:
					case LicenseType.Trial:
						// Each trial key adds one 30-day period: with Count 1, a check 61 days
						// after installation gives 61 > 60, which is a Violation.
						if (DateTime.Now.Subtract(InstallationTime).Days > trialPeriodLength * (Count + 1)) return LicenseSummary.Violation;
						return LicenseSummary.Trial;
					case LicenseType.Server:
						if (DeployedServersCount > Count)//<= Количество серверов
							return LicenseSummary.Violation;
						return LicenseSummary.Licensed;
					default:
						return LicenseSummary.Violation;
				}
			}
		}
		[XmlIgnore]
		public int Count
		{
			get
			{
				if (!counted) CountLicenses();
				return count;
			}
		}
		LicenseType type;
		int count;
		private bool violation;
		string[] keys;
		bool counted;
		[XmlArray]
		public string[] Keys
		{
			// Reading Keys runs the count, so this getter, and XML serialization with it, gives
			// only the distinct keys found in a bin.
			get
			{
				if (!counted) CountLicenses();
				return keys;
			}
			set { keys = value; }
		}
		[XmlAttribute]
		public DateTime InstallationTime { get; set; }
		[XmlAttribute]
		public DateTime LastCheck { get; set; }
		[XmlAttribute]
		public bool Violation
		{
			get
			{
				switch (Type)
				{
					case LicenseType.None:
					case LicenseType.Trial:
						return (DateTime.Now.Subtract(InstallationTime).Days > trialPeriodLength * (Count + 1));
					case LicenseType.Server:
						return (this.DeployedServersCount > Count);
					default:
						return false;
				}
			}
			set { this.violation = value; }
		}
		[XmlIgnore]
		public int TrialDaysLeft
		{
			get
			{
				// Worked example: a Trial type with Count 2 at 45 days gives 30 - 45 + 60 = 45; an
				// install with no keys at 45 days gives -15, clamped to 0.
				int days = trialPeriodLength - DateTime.Now.Subtract(InstallationTime).Days;
				if (Type == LicenseType.Trial)
					days += trialPeriodLength * Count;
				if (days >= 0)
				{
					return days;
				}
				else
				{
					return 0;
				}
			}
		}
		[XmlIgnore]
		public bool TrialIsExpired
		{
			get
			{
				// Zero counts as expired, so an install with no keys is expired from day 30.
				return TrialDaysLeft <= 0;
			}
		}

		[XmlIgnore]
		public int DeployedServersCount
		{
			get
			{
				return SPFarm.Local.Solutions[Globals.SolutionName + ".wsp"].DeployedServers.Count;
			}
		}

		public LicenseInfo()
		{
			type = LicenseType.None;
			count = 0;
			keys = new string[0];
			InstallationTime = DateTime.Now;
			LastCheck = DateTime.MinValue;
			violation = false;
			counted = false;
		}
		public LicenseInfo(string[] keys, DateTime installationTime)
			: this()
		{
			type = LicenseType.None;
			count = 0;
			this.keys = keys;
			InstallationTime = installationTime;
		}

		void CountLicenses()
		{
			type = LicenseType.None;
			count = 0;
			List<string> uniqueKeys = new List<string>();
			string[] types;
			CheckLicenseKeys(keys, out types);
			for (int i = 0; i < keys.Length; i++)
			{
				if (types[i] != "Incorrect")
				{
					if (!uniqueKeys.Contains(keys[i]))
					{
						int expVal;
						// A numeric kind adds that number of seats and marks People; any other
						// valid kind adds one.
						bool isNumber = Int32.TryParse(types[i], out expVal);
						if (!isNumber) expVal = 1;
						this.count += expVal;
						uniqueKeys.Add(keys[i]);
						switch (types[i])
						{
							case "Trial":
								{
									type |= LicenseType.Trial;
									break;
								}
							case "Limited":
								{
									type |= LicenseType.Limited;
									break;
								}
							case "Server":
								{
									type |= LicenseType.Server;
									break;
								}
							default:
								if (isNumber)
									type |= LicenseType.People;
								break;
						}
					}
				}
			}
			if (type != LicenseType.None)
			{
				// Example: trial keys give 1 | 2 = 3, and XOR with None leaves 2, which is Trial;
				// a Server key plus a numeric key give 1 | 16 | 8 = 25, which becomes 24, not a
				// single kind, so the type is Multiple with Count 0.
				type ^= LicenseType.None;
				if (type != LicenseType.Trial && type != LicenseType.Limited && type != LicenseType.People && type != LicenseType.Server)
				{
					type = LicenseType.Multiple;
					this.count = 0;
				}
			}
			// Incorrect and repeated keys are dropped, and first occurrences keep their original
			// order.
			this.keys = uniqueKeys.ToArray();
			counted = false;
		}
		static void CheckLicenseKeys(string[] keys, out string[] types)
		{
			// GetAllBins skips any .bin resource that throws while loading, including one that
			// fails the signature check; a key takes the KeysType of the first bin that holds its
			// hash.
			List<Bin> keysBin = Bin.GetAllBins(Assembly.GetExecutingAssembly());
			types = new string[keys.Length];
			for (int i = 0; i < keys.Length; i++)
			{
				types[i] = "Incorrect";
				foreach (var item in keysBin)
				{
					if (item.ContainsKey(keys[i]))
					{
						types[i] = item.KeysType;
						break;
					}
				}
			}
		}

		public override string ToString()
		{
			// Reads Type and Count, so it runs the key check and gives text such as "Server 2".
			return string.Format("{0} {1}", this.Type, this.Count);
		}

	}
}
