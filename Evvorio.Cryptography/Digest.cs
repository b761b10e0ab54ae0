using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace Evvorio.Cryptography
{
	/// <summary>
	/// Summary description for Digest.
	/// </summary>
	[ToolboxBitmap(typeof(Digest),"Digest.bmp")]
	public class Digest : System.ComponentModel.Component
	{
		private System.ComponentModel.Container components = null;
		private RSACryptoServiceProvider SunRSA = null;
		private RSACryptoServiceProvider RSA = null;
		protected string name = "";
		protected string owner = "";
		protected int num = -1;
		protected string notes = "";
		protected bool d =false;
		protected DateTime bdt = DateTime.Now;
		public static string Dalrerio="<RSAKeyValue><Modulus>0PKC2XU+XUkaVcbtsVIpfw+0FR/6LsKrZ0LSoulUMtqgzN03mqgwsV2FTqTpv3sTVZdhZtRtCdoBSAJVhMg2DBsugnYFuRswLXdN6MGJoQgHGlprTKYUQofi4dRDEroBbyVYPPAitTFePp/R54+EFIDCCa5KMj2jG7UET6LuNuU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		public int NumKey
		{
			get
			{
				return num;
			}
		}
		///<summary>
		/// Возвращает внутриний объект RSA
		///</summary>
		public RSACryptoServiceProvider RSAKey
		{
			get
			{
				return RSA;
			}
		}
		///<summary>
		/// Возвращает имя ключа
		///</summary>
		public string KeyName
		{
			get
			{
				return name;
			}
		}
		///<summary>
		/// Возвращает имя владельца
		///</summary>
		public string Owner
		{
			get
			{
				return owner;
			}
		}
		///<summary>
		/// Возвращает поставщика ключей
		///</summary>
		public string Site
		{
			get 
			{
				return "http://www.vendor.example/uniprog/key"+num.ToString()+".xml";
			}
		}
		///<summary>
		/// Возвращает дополнительную информацию
		///</summary>
		public string Notes
		{
			get
			{
				return notes;
			}
		}
		///<summary>
		/// Возвращает ограничение на шифрацию и дешифрацию
		///</summary>
		public bool D
		{
			get
			{
				return d;
			}
		}
		public Digest(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
			Init();
		}

		public Digest()
		{
			InitializeComponent();
			Init();
		}
		private void Init()
		{
			SunRSA = new RSACryptoServiceProvider();
			
			XmlDocument xd = new XmlDocument();
			// With no resolver, external entities and DTDs referenced by the file are not fetched.
			xd.XmlResolver = null;
			try
			{
				xd.Load("key0pr.xml");
				XmlElement root = xd["Dalrerio"];
				if(root!=null)
				{
					XmlNode xn=root["PrivateKey"];
					if(xn!=null)
					{
						SunRSA.FromXmlString(xn["RSAKeyValue"].OuterXml);
						// The loaded master key is accepted only if its public part, serialized as
						// XML, matches Dalrerio character for character. Any other key counts as a
						// bad file.
						if(SunRSA.ToXmlString(false)!=Dalrerio)
							throw new Exception("Do not correct.");
					}
					else
						throw new Exception("Do not correct.");
				}
				else
					throw new Exception("Do not correct.");
			}
			catch(Exception e)
			{
				// After this fallback SunRSA holds only the public key, so SaveKeys cannot sign
				// and returns false.
				SunRSA.FromXmlString(Dalrerio);
			}
			RSA = new RSACryptoServiceProvider();
			RSA.FromXmlString(Dalrerio);
		}
		///<summary>
		/// Загружает ключ по умолчанию
		///</summary>
		public void Clear()
		{
			name="";
			owner="";
			num=-1;
			notes="";
			d=false;
			// This restores the public-only default key, so the component can verify but not sign
			// with RSA.
			RSA.FromXmlString(Dalrerio);
		}
		///<summary>
		/// Создает новый ключ
		///</summary>
		public void CreateNewKey()
		{
			// Only the key is replaced by a fresh random pair. The name, owner and other fields
			// keep their current values.
			RSA = new RSACryptoServiceProvider();
		}
		///<summary>
		/// Возвращает ключ
		///</summary>
		public string GetKey(bool pr)
		{
			return RSA.ToXmlString(pr);
		}
		/// <summary>
		/// Besides building the element, this overwrites the name, owner, num, d, bdt and notes
		/// fields with the values passed in. A null name, owner or notes leaves both the element
		/// and the field out.
		/// </summary>
		private XmlElement GetKey(bool PrivateKey,ref XmlDocument doc,string kname,string kowner,int kfile,string knotes,DateTime dt,bool dil)//Создает публичный или приватный ключи
		{
			XmlElement root = null;
			if(PrivateKey==false)
			{
				root = doc.CreateElement("PublicKey");
			}
			else
			{
				root = doc.CreateElement("PrivateKey");
			}
			XmlElement xo = null;
			if(kname!=null)
			{
				xo=doc.CreateElement("Name");
				xo.InnerText = kname;
				root.AppendChild(xo);
				name = kname;
			}
			if(kowner!=null)
			{
				xo=doc.CreateElement("Owner");
				xo.InnerText=kowner;
				root.AppendChild(xo);
				owner=kowner;
			}
			
			xo=doc.CreateElement("Site");
			xo.InnerText="http://www.vendor.example/uniprog/key"+kfile.ToString()+".xml";
			root.AppendChild(xo);
			num=kfile;
			xo=doc.CreateElement("D");
			xo.InnerText=dil.ToString();
			root.AppendChild(xo);
			d=dil;
			xo=doc.CreateElement("BeginDate");
			xo.InnerText=dt.ToString();
			root.AppendChild(xo);
			bdt=dt;
			if(knotes!=null)
			{
				xo=doc.CreateElement("Notes");
				xo.InnerText=knotes;
				root.AppendChild(xo);
				notes=knotes;
			}
			XmlDocumentFragment xmldf = doc.CreateDocumentFragment();
			// Passing PrivateKey true embeds the full key pair, and false embeds only the modulus
			// and exponent.
			xmldf.InnerXml=RSA.ToXmlString(PrivateKey);
			root.AppendChild(xmldf);
			return root;
		}
		///<summary>
		/// Проверяет подпись документа
		///</summary>
		public bool CheckSignatureXmlFile(XmlDocument doc)
		{
			XmlElement xe = doc["Dalrerio"];
			XmlElement xn = xe["Signature"];
			SignedXml xmlSign = new SignedXml();
			xmlSign.LoadXml(xn);
			// The check uses the current RSA key, not SunRSA, and does not use the key given in
			// KeyInfo. A missing Dalrerio or Signature element throws.
			if(xmlSign.CheckSignature(RSA))
				return true;
			else
				return false;
		}
		///<summary>
		/// Возвращает подпись документа
		///</summary>
		public string GetSignatureXml(XmlElement source)
		{
			SignedXml xmlSign = new SignedXml();
			xmlSign.SigningKey = RSA;
			KeyInfo ki = new KeyInfo();
			// The signature is made with RSA, but KeyInfo advertises SunRSA's public key.
			ki.AddClause(new RSAKeyValue(SunRSA));
			xmlSign.KeyInfo = ki;
			DataObject dataObject = new DataObject();
			// Only the child nodes of source go into the signed Object, under Id "Sign".
			dataObject.Data = source.ChildNodes;
			dataObject.Id = "Sign";
			xmlSign.AddObject(dataObject);
			Reference reference = new Reference();
			reference.Uri = "#Sign";
			xmlSign.AddReference(reference);
			xmlSign.ComputeSignature();
			
			return xmlSign.GetXml().OuterXml;
		}
		///<summary>
		///  Сохраняет публичный и приватный ключи
		/// <param name="dir">Путь для сохраняемого файла</param>
		/// <param name="kname">Имя ключа</param>
		/// <param name="kowner">Создатель ключа</param>
		/// <param name="num">Номер файла для публикации на ресурсе</param>
		/// <param name="knotes">Дополнительная информация</param>
		/// <param name="dt">Начало действия ключа</param>
		/// <param name="dil">Ограничение </param>
		///</summary>
		public bool SaveKeys(string dir,string kname,string kowner,string knotes,DateTime dt,bool dil,int num)
		{
			try
			{
				// This exports the private parts only to check that SunRSA and RSA have them. Without
				// them, saving fails here, before any field changes, rather than later.
				SunRSA.ToXmlString(true);
				RSA.ToXmlString(true);
			}
			catch
			{
				return false;
			}
			XmlDocument xdoc = new XmlDocument();
			XmlProcessingInstruction decl = xdoc.CreateProcessingInstruction("xml","version='1.0'");
			xdoc.AppendChild(decl);
			XmlElement root = xdoc.CreateElement("Dalrerio");
			// The private key file, key{num}pr.xml, is written first and the public file second.
			// Both are signed by SunRSA over an Object with Id "Key" so that LoadKey accepts them.
			XmlElement xe = GetKey(true,ref xdoc,kname,kowner,num,knotes,dt,dil);
			root.AppendChild(xe);
			xdoc.AppendChild(root);
			SignedXml xmlSign = new SignedXml();
			xmlSign.SigningKey = SunRSA;
			KeyInfo ki = new KeyInfo();
			ki.AddClause(new RSAKeyValue(SunRSA));
			xmlSign.KeyInfo = ki;
			DataObject dataObject = new DataObject();
			// The children of root are signed, not root itself, so the Dalrerio wrapper stays
			// outside the signed data.
			dataObject.Data = root.ChildNodes;
			dataObject.Id = "Key";
			xmlSign.AddObject(dataObject);
			Reference reference = new Reference();
			reference.Uri = "#Key";
			xmlSign.AddReference(reference);
			xmlSign.ComputeSignature();
			
			XmlDocument doc0 = new XmlDocument();
			decl = doc0.CreateProcessingInstruction("xml","version='1.0'");
			doc0.AppendChild(decl);
			root = doc0.CreateElement("Dalrerio");
			XmlDocumentFragment xmldf = doc0.CreateDocumentFragment();
			xmldf.InnerXml=xmlSign.GetXml().OuterXml;
			root.AppendChild(xmldf);
			doc0.AppendChild(root);
			doc0.Save(dir+"\\key"+num.ToString()+"pr.xml");
			
			XmlDocument doc1 = new XmlDocument();
			decl = doc1.CreateProcessingInstruction("xml","version='1.0'");
			doc1.AppendChild(decl);
			root = doc1.CreateElement("Dalrerio");
			xe = GetKey(false,ref doc1,kname,kowner,num,knotes,dt,dil);
			root.AppendChild(xe);
			doc1.AppendChild(root);
			xmlSign = new SignedXml();
			xmlSign.SigningKey = SunRSA;
			ki = new KeyInfo();
			ki.AddClause(new RSAKeyValue(SunRSA));
			xmlSign.KeyInfo = ki;
			dataObject = new DataObject();
			dataObject.Data = root.ChildNodes;
			dataObject.Id = "Key";
			xmlSign.AddObject(dataObject);
			reference = new Reference();
			reference.Uri = "#Key";
			xmlSign.AddReference(reference);
			xmlSign.ComputeSignature();
			XmlDocument doc = new XmlDocument();
			decl = doc.CreateProcessingInstruction("xml","version='1.0'");
			doc.AppendChild(decl);
			root = doc.CreateElement("Dalrerio");
			xmldf = doc.CreateDocumentFragment();
			xmldf.InnerXml=xmlSign.GetXml().OuterXml;
			root.AppendChild(xmldf);
			doc.AppendChild(root);
			doc.Save(dir+"\\key"+num.ToString()+".xml");
			return true;
		}
		public bool SaveKeys(string dir)
		{
			// This reuses the stored metadata. After Clear, num is -1, which gives files named
			// key-1pr.xml and key-1.xml.
			return SaveKeys(dir,name,owner,notes,bdt,d,num);
		}
		///
		/// Устанавливает значения ключа
		///
		public bool SetKeys(string key,string kname,string kowner,string knotes,DateTime dt,bool dil,int inum)
		{
			try
			{
				// The metadata fields change only if the key string parses.
				RSA.FromXmlString(key);
				name = kname;
				owner = kowner;
				notes = knotes;
				d = dil;
				num = inum;
				bdt = dt;
			}
			catch
			{
				return false;
			}
			return true;
		}
		///
		/// Загружает из файла.
		///
		public bool LoadKey(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			try
			{
				doc.Load(fileName);
				XmlElement root = doc["Dalrerio"];
				if(root!=null)
				{
					SignedXml xmlSign = new SignedXml();
					XmlNodeList nodeList = root.GetElementsByTagName("Signature");
					xmlSign.LoadXml((XmlElement)nodeList[0]);
					if(xmlSign.CheckSignature(SunRSA)==false)
						return false;
					// Only one reference is accepted, and it must point to "#Key". The signed
					// content is then the same element that is read below.
					if(xmlSign.SignedInfo.References.Count!=1 || ((Reference)xmlSign.SignedInfo.References[0]).Uri!="#Key")
						return false;
					// Exactly one element may carry an Id of "Key" in any letter case. This way
					// GetIdElement cannot resolve to a different element from the one that was
					// signed.
					if(doc.SelectNodes("//*[@Id='Key' or @id='Key' or @ID='Key']").Count!=1)
						return false;
					root=  xmlSign.GetIdElement(doc,"Key");
					if(root==null)
						return false;
					
					XmlNode keyNode=root["PrivateKey"];
					if(keyNode!=null)
					{
						RSA.FromXmlString(keyNode["RSAKeyValue"].OuterXml);
					}
					else
					{
						keyNode=root["PublicKey"];
						if(keyNode!=null)
						{
							RSA.FromXmlString(keyNode["RSAKeyValue"].OuterXml);
						}
						else
							return false;
					}
					// These fields keep their previous values when the element is absent.
					if(keyNode["Name"]!=null)
					{
						name = keyNode["Name"].InnerText;
					}
					if(keyNode["Owner"]!=null)
					{
						owner = keyNode["Owner"].InnerText;
					}
					if(keyNode["Notes"]!=null)
					{
						notes = keyNode["Notes"].InnerText;
					}
					DateTime begin;
					if(keyNode["BeginDate"]!=null && DateTime.TryParse(keyNode["BeginDate"].InnerText, out begin))
					{
						bdt = begin;
					}
					// Only the exact text "True", as written by bool.ToString, sets d. Any other
					// value or a missing element clears it.
					if(keyNode["D"]!=null && keyNode["D"].InnerText=="True")
					{
						d=true;
					}
					else
					{
						d=false;
					}
					// The key number comes from the file name, not from the signed Site element.
					// For example, "key12pr.xml" becomes "12pr.xml" and then "12", while
					// "key7.xml" becomes "7". A name without digits there makes int.Parse throw,
					// and the method returns false.
					fileName=fileName.Remove(0,fileName.LastIndexOf("ey")+2);
					if(fileName.IndexOf("pr")!=-1)
						fileName=fileName.Substring(0,fileName.IndexOf("pr"));
					else
						fileName=fileName.Substring(0,fileName.IndexOf("."));
					num = int.Parse(fileName);
				}
				else
					return false;
			}
			catch(Exception e)
			{
				return false;
			}
			return true;
		}
		///
		///  Required method for Designer support
		///
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
	}
}
