/*
 * Holds a profile's name, description, tier, flags, an RSA signing key and two key byte arrays,
 * and round-trips them through XML. Changing Description or Tier clears both arrays, and the
 * PublicKey and PrivateKey getters call ProfileLoader.wyx(this) whenever their field is null, so
 * the keys are rebuilt lazily on next use. LoadFromXml feeds ReadContent and ToXmlString feeds
 * WriteContent. With full false, WriteContent leaves out Description and PrivateKey.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

#pragma warning disable

internal class ProfileConfig
{
	private string name;

	private string description;

	private EntryKind kind;

	private byte[] publicKey;

	private byte[] privateKey;

	private bool isActive;

	private bool isDefault;

	private int tier;

	private RSACryptoServiceProvider signingKey;

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	public string Description
	{
		get
		{
			return description;
		}
		set
		{
			if (value != description)
			{
				description = value;
				signingKey = KeyHelper.xal();
				publicKey = null;
				privateKey = null;
			}
		}
	}

	public int Tier
	{
		get
		{
			return tier;
		}
		set
		{
			// Tier must lie within StateMixer.yws(7) and yws(8), both ends allowed. The
			// constructor starts tier at the lower bound.
			if (value < StateMixer.yws(7) || value > StateMixer.yws(8))
			{
				throw new ArgumentOutOfRangeException(StringResources.ywm(10252), StringResources.ywm(10256));
			}
			if (value != tier)
			{
				publicKey = null;
				privateKey = null;
				tier = value;
			}
		}
	}

	public EntryKind Kind
	{
		get
		{
			return kind;
		}
		set
		{
			kind = value;
		}
	}

	public bool IsActive
	{
		get
		{
			return isActive;
		}
		set
		{
			isActive = value;
		}
	}

	public bool IsDefault
	{
		get
		{
			return isDefault;
		}
		set
		{
			isDefault = value;
		}
	}

	/// <summary>
	/// Gives yws(10) when the profile is the default and yws(9) otherwise.
	/// </summary>
	public int Rank => (!isDefault) ? StateMixer.yws(9) : StateMixer.yws(10);

	internal RSACryptoServiceProvider SigningKey => signingKey;

	internal byte[] PublicKey
	{
		get
		{
			if (publicKey == null)
			{
				ProfileLoader.wyx(this);
			}
			return publicKey;
		}
		set
		{
			publicKey = value;
		}
	}

	internal byte[] PrivateKey
	{
		get
		{
			if (privateKey == null)
			{
				ProfileLoader.wyx(this);
			}
			return privateKey;
		}
		set
		{
			privateKey = value;
		}
	}

	public ProfileConfig()
	{
		tier = StateMixer.yws(7);
		isDefault = StateMixer.yws(2) != 0;
		signingKey = KeyHelper.xal();
	}

	public virtual void LoadFromXml(string xml)
	{
		// Parses the string as XML content, with the node type taken from yws(2).
		XmlTextReader xmlReader = new XmlTextReader(xml, (XmlNodeType)StateMixer.yws(2), null);
		// Input that carries a DTD makes the reader throw instead of being processed.
		xmlReader.DtdProcessing = DtdProcessing.Prohibit;
		ReadContent(xmlReader);
		xmlReader.Close();
	}

	public virtual string ToXmlString(bool full)
	{
		StringWriter stringWriter = new StringWriter();
		XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
		WriteContent(xmlTextWriter, full);
		xmlTextWriter.Close();
		string result = stringWriter.ToString();
		stringWriter.Close();
		return result;
	}

	/// <summary>
	/// Child elements may come in any order, and a missing one leaves its field unchanged. Fields
	/// are set directly, bypassing the setters, so a read Tier is not range-checked and a read
	/// Description keeps the current keys.
	/// </summary>
	public virtual void ReadContent(XmlReader reader)
	{
		reader.ReadStartElement();
		while (reader.IsStartElement())
		{
			string elementName = reader.Name;
			if (elementName == StringResources.ywm(10321))
			{
				name = reader.ReadElementString();
			}
			else if (elementName == StringResources.ywm(10472))
			{
				description = reader.ReadElementString();
			}
			else if (elementName == StringResources.ywm(10341))
			{
				KeyHelper.xae(signingKey, reader, StringResources.ywm(10341));
			}
			else if (elementName == StringResources.ywm(10488))
			{
				publicKey = KeyHelper.xab(reader, StringResources.ywm(10488));
			}
			else if (elementName == StringResources.ywm(10504))
			{
				privateKey = KeyHelper.xab(reader, StringResources.ywm(10504));
			}
			else if (elementName == StringResources.ywm(10359))
			{
				tier = int.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
			}
			else if (elementName == StringResources.ywm(10521))
			{
				isActive = bool.Parse(reader.ReadElementString());
			}
			else if (elementName == StringResources.ywm(10585))
			{
				// Enum.Parse is case-sensitive and also accepts numeric text.
				kind = (EntryKind)Enum.Parse(typeof(EntryKind), reader.ReadElementString());
			}
			else if (elementName == StringResources.ywm(10606))
			{
				isDefault = bool.Parse(reader.ReadElementString());
			}
			else
			{
				string format = StringResources.ywm(10620);
				// Any unrecognised child element aborts the whole read, so new elements need a
				// branch here.
				throw new InvalidOperationException(string.Format(format, reader.Name));
			}
		}
		reader.ReadEndElement();
	}

	public virtual void WriteContent(XmlWriter writer, bool full)
	{
		writer.WriteStartElement(StringResources.ywm(10707));
		writer.WriteElementString(StringResources.ywm(10742), Name);
		if (full)
		{
			writer.WriteElementString(StringResources.ywm(10746), Description);
		}
		// The full flag goes through so KeyHelper.xad can decide how much of the signing key to
		// write.
		KeyHelper.xad(SigningKey, writer, StringResources.ywm(11786), full);
		// The getter is used, not the field, so a cleared key is regenerated before encoding. A
		// key that is still null makes Convert.ToBase64String throw.
		writer.WriteElementString(StringResources.ywm(11823), Convert.ToBase64String(PublicKey));
		if (full)
		{
			writer.WriteElementString(StringResources.ywm(11806), Convert.ToBase64String(PrivateKey));
		}
		writer.WriteElementString(StringResources.ywm(11839), Tier.ToString(CultureInfo.InvariantCulture));
		// Only true is written, and ReadContent then leaves isActive at its prior value when the
		// element is absent.
		if (IsActive)
		{
			writer.WriteElementString(StringResources.ywm(11843), IsActive.ToString(CultureInfo.InvariantCulture));
		}
		if (Kind != default(EntryKind))
		{
			writer.WriteElementString(StringResources.ywm(11871), Kind.ToString());
		}
		// Only false is written. A missing element keeps the reader's current isDefault.
		if (!IsDefault)
		{
			writer.WriteElementString(StringResources.ywm(11884), IsDefault.ToString(CultureInfo.InvariantCulture));
		}
		writer.WriteEndElement();
	}
}
