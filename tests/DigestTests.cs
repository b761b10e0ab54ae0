/*
 * Tests the Digest signer. A document signed with a throwaway RSA key verifies, and stops
 * verifying once one attribute changes. A key file signed by any key other than the master key is
 * refused by LoadKey. SaveKeys writes nothing for a key that cannot make keys. Clear restores the
 * built-in public key. The assembly attribute turns off parallel test runs for the whole test
 * assembly, since the tests share process state such as the IRDA_STATIONS variable and the
 * settings file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using Evvorio.Cryptography;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class DigestTests
	{
		// A key of the test's own, handed to SetKeys as a user's personal key would be after LoadKey.
		public static Digest KeyedDigest(out RSACryptoServiceProvider rsa, int num = 7)
		{
			// A new 1024-bit pair is made on each call. ToXmlString(true) hands SetKeys the
			// private parameters as well, which signing needs.
			rsa = new RSACryptoServiceProvider(1024);
			var d = new Digest();
			Assert.True(d.SetKeys(rsa.ToXmlString(true), "Test key", "Tester", "", DateTime.Now, false, num));
			return d;
		}

		// The document as Form1.mbSave_ItemClick builds it when a personal key is chosen.
		static XmlDocument SignedDocument(Digest d)
		{
			var doc = new XmlDocument();
			// nRoot is only the signed content and is never attached to doc. Only the XML returned
			// by GetSignatureXml goes into the document.
			XmlElement nRoot = doc.CreateElement("Dalrerio");
			XmlElement radio = doc.CreateElement("Radiostation");
			radio.SetAttribute("type", "RP#");
			radio.SetAttribute("version", "2");
			radio.InnerXml = "<Range>145,149,165,174,174,174,174,174</Range><Channel Rx=\"145500000\" Tx=\"145500000\" />";
			nRoot.AppendChild(radio);
			XmlElement signed = doc.CreateElement("Dalrerio");
			XmlDocumentFragment frag = doc.CreateDocumentFragment();
			frag.InnerXml = d.GetSignatureXml(nRoot);
			signed.AppendChild(frag);
			doc.AppendChild(signed);
			var reread = new XmlDocument();
			// The document is serialised and parsed again, so the check runs on nodes read from
			// text, as a saved file would give, not on the in-memory nodes.
			reread.LoadXml(doc.OuterXml);
			return reread;
		}

		[Fact]
		public void SignedDocumentChecksAndFailsOnceChanged()
		{
			RSACryptoServiceProvider rsa;
			Digest d = KeyedDigest(out rsa);
			XmlDocument doc = SignedDocument(d);
			Assert.True(d.CheckSignatureXmlFile(doc));

			var channel = (XmlElement)doc.SelectSingleNode("//Channel");
			// Rx goes from 145500000 to 146000000 inside the signed content, so the recomputed
			// digest no longer matches.
			channel.SetAttribute("Rx", "146000000");
			Assert.False(d.CheckSignatureXmlFile(doc));
		}

		[Fact]
		public void LoadKeyRefusesKeyNotSignedByMaster()
		{
			// a key file in the vendor's form, but signed by a key of the test's own
			RSACryptoServiceProvider forger = new RSACryptoServiceProvider(1024);
			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Dalrerio");
			// D is True inside the forged key, so that the asserts below can show that a refused
			// load keeps none of the key's fields.
			root.InnerXml = "<PublicKey><Name>Forged</Name><D>True</D>" + forger.ToXmlString(false) + "</PublicKey>";
			// This is an enveloping signature: the key content sits in a DataObject with Id "Key",
			// and the Reference points at it as "#Key".
			var xmlSign = new System.Security.Cryptography.Xml.SignedXml();
			xmlSign.SigningKey = forger;
			var obj = new System.Security.Cryptography.Xml.DataObject();
			obj.Data = root.ChildNodes;
			obj.Id = "Key";
			xmlSign.AddObject(obj);
			var reference = new System.Security.Cryptography.Xml.Reference();
			reference.Uri = "#Key";
			xmlSign.AddReference(reference);
			xmlSign.ComputeSignature();
			var file = new XmlDocument();
			XmlElement froot = file.CreateElement("Dalrerio");
			froot.InnerXml = xmlSign.GetXml().OuterXml;
			file.AppendChild(froot);
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, "key5.xml");
			file.Save(path);

			var d = new Digest();
			// LoadKey returns false, and KeyName and D keep their empty defaults.
			Assert.False(d.LoadKey(path));
			Assert.Equal("", d.KeyName);
			Assert.False(d.D);
		}

		[Fact]
		public void SaveKeysRefusesWithoutMasterKey()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			RSACryptoServiceProvider rsa;
			Digest d = KeyedDigest(out rsa);
			// The key from KeyedDigest was set with false as its sixth argument. SaveKeys refuses
			// it, and the folder stays empty.
			Assert.False(d.SaveKeys(dir, "n", "o", "", DateTime.Now, true, 3));
			Assert.Empty(Directory.GetFiles(dir));
		}

		[Fact]
		public void ClearBringsBackDefaultKey()
		{
			RSACryptoServiceProvider rsa;
			Digest d = KeyedDigest(out rsa);
			d.Clear();
			Assert.Equal("", d.KeyName);
			Assert.Equal(-1, d.NumKey);
			// Clear has to bring back the built-in Dalrerio public key and set NumKey to -1, no
			// matter what SetKeys loaded before.
			Assert.Equal(Digest.Dalrerio, d.RSAKey.ToXmlString(false));
		}
	}
}
