/*
 * Command-line tool that validates an XML file against an XSD schema and writes a trace to an
 * error file: each element, each attribute and each text value it reads, plus any validation
 * errors. Main takes the XML, schema and output paths, opens the output writer, then reads the
 * document through a validating reader while a progress form steps forward. The two callbacks and
 * ScriveErrori share the static flag, writer and reader, so the writer must exist before any
 * callback fires. If nothing went wrong, the output is finally replaced by a single success line.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Evsanor.Paghe
{
	// ogni elemento validato è scritto in linea crea un file errori
	public class ValidaXmlDoc {
		private static bool siValido=true;
		private static StreamWriter errScrittore;
		private static XmlValidatingReader valLettore=null;
		public static void Main(string[] args){
				//------------- verifica e creazione parametri-----
				if (args.Length < 3)
				{
					string paramPass="";
					int ciclo;
					for (ciclo=0;ciclo<args.Length;ciclo++)
						paramPass+=args[ciclo];
					string strErr = string.Format("Paramatri passati:\n {0} \nSono errati",paramPass);
					MessageBox.Show(strErr,"Paghe-Telematico errore in xsdvalid");
					return ;
				}

				string fileXML_input=args[0];
				string fileSchema_input=args[1];
				string fileErrori_output=args[2];
				if (!File.Exists(fileXML_input))
				{
					string strErr = string.Format("Il file XML {0} \nInesistente.",fileXML_input);
					MessageBox.Show(strErr,"Paghe-Telematico errore in xsdvalid");
					return ;
				}
				if (!File.Exists(fileSchema_input))
				{
					string strErr = string.Format("Il file Schema {0} \nInesistente.",fileSchema_input);
					MessageBox.Show(strErr,"Paghe-Telematico errore in xsdvalid");
					return ;
				}
				try{
					// The output file is created or truncated before validation starts, because
					// every callback writes through this writer.
					errScrittore = File.CreateText(fileErrori_output);
					errScrittore.Flush();
				}
				catch(Exception Err) {
					MessageBox.Show("Errore durante creazione file errori\n"
						+"Descrizione errore : "+Err.Message,"Paghe-Telematico errore in xsdvalid");
					return;
				}
				//----------------------------------------------------
				// crea la form con la progressbar
				clsFormProBar formProBar = new clsFormProBar();
				// From 1 with step 10, the bar reads 11, 21 … 91, then clamps at 100 from the
				// tenth read on, so it moves only for the first nodes.
				formProBar.progressBar1.Minimum=1;
				formProBar.progressBar1.Step=10;
				formProBar.progressBar1.Maximum=100;
				formProBar.Visible=true;
	
				//----------------------------
				XmlTextReader xmlReader=null;
				XmlTextReader schemaReader=null;
				XmlSchemaCollection schemaCol = new XmlSchemaCollection();
				try
				{
					xmlReader=new XmlTextReader(fileXML_input);
					schemaReader=new XmlTextReader(fileSchema_input);
					
					// The handler is attached before Add, so schema errors raised while the schema
					// is compiled reach ValidationSchemaCallBack instead of being thrown.
					schemaCol.ValidationEventHandler += new 
						ValidationEventHandler(ValidationSchemaCallBack);
					schemaCol.Add(null, schemaReader);
					valLettore = new XmlValidatingReader(xmlReader);
					valLettore.ValidationType = ValidationType.Schema;
					valLettore.Schemas.Add(schemaCol);
					valLettore.ValidationEventHandler += new 
						ValidationEventHandler(ValidationDocumentoCallBack);
					while (valLettore.Read()){
						formProBar.progressBar1.PerformStep();
						// MoveToContent skips whitespace, comments and processing instructions, so
						// only elements and text reach the switch.
						valLettore.MoveToContent();

						switch(valLettore.NodeType){
							case XmlNodeType.Element:
								ScriveErrori("\r\n __Ele__ "+ valLettore.LocalName);
								string targetNS = valLettore.NamespaceURI;
								for (int i = 0; i < valLettore.AttributeCount; i++){
									valLettore.MoveToAttribute(i);
									// Unprefixed attributes have an empty namespace, so they are
									// written only when the element itself has no namespace;
									// schema-supplied defaults are skipped.
									if(!valLettore.IsDefault && valLettore.NamespaceURI == targetNS)
										ScriveErrori("\r\n __Ele__ "+ 
										    valLettore.LocalName+" __Val__ "+valLettore.Value);
								}
								break;
							case XmlNodeType.Text:
								ScriveErrori (" __Val__ "+valLettore.Value);
								break;
						}
					}
				}
				catch(Exception Err){
					// An exception also counts as invalid, so the success text below never
					// overwrites the error written here.
					siValido=false;
					ScriveErrori("\n __Err2__"+Err.Message);
					MessageBox.Show("Errore genrico\n"+Err.Message,"Paghe-Telematico errore in xsdvalid");
				}
				finally{
					errScrittore.Flush();
					errScrittore.Close();
					if (xmlReader.ReadState != ReadState.Closed)
						xmlReader.Close(); 
					if (schemaReader.ReadState != ReadState.Closed)
						schemaReader.Close();
					if (valLettore!=null && valLettore.ReadState != ReadState.Closed)
						valLettore.Close();
				}
				if (siValido) {
					// CreateText truncates the file, so the whole element trace is discarded and
					// only the success line remains.
					errScrittore = File.CreateText(fileErrori_output);
					ScriveErrori("Documento valido\r\n");
					errScrittore.Flush();
					errScrittore.Close ();
				}
		}
		public static void ValidationDocumentoCallBack(object sender, ValidationEventArgs e) {
			siValido=false;
			ScriveErrori ("\n\r__Err1__");
			ScriveErrori (" Riga="+ e.Exception.LineNumber);
			ScriveErrori (" Posizione="+ e.Exception.LinePosition);
			ScriveErrori (" __FineErr1__ "+e.Message);
		}
		public static void ValidationSchemaCallBack(object sender, ValidationEventArgs e) {
			siValido=false;
			ScriveErrori ("\n\r__Err1__");
			ScriveErrori (" Riga="+ e.Exception.LineNumber);
			ScriveErrori (" Posizione="+ e.Exception.LinePosition);
			ScriveErrori (" __FineErr1__ Errore nello schema "+e.Message);
		}
		// Rimuove namespace se presente
		public static void ScriveErrori(string stringa) {
			// The namespace URI plus a colon is stripped using the reader's current position.
			// Before the reader exists, for example during schema compilation, text is written
			// unchanged.
			if (valLettore!=null && valLettore.NamespaceURI!="")
				stringa= Regex.Replace(stringa,Regex.Escape(valLettore.NamespaceURI+":"),"");
			errScrittore.Write(stringa);
		}
	}
// form con  progress bar
	

/// <summary>
/// Riepilogo di clsFormproBar.
/// </summary>
public class clsFormProBar : System.Windows.Forms.Form
{
	/// <summary>
	/// Public so that Main can set the limits and call PerformStep directly; Main overrides the
	/// Step of 1 set in InitializeComponent with 10.
	/// </summary>
	public System.Windows.Forms.ProgressBar progressBar1;

	private System.ComponentModel.Container components = null;

	public clsFormProBar() {
		//
		// Necessario per il supporto di Progettazione Windows Form
		//
		InitializeComponent();
	}

	/// <summary>
	/// Ripulire le risorse in uso.
	/// </summary>
	protected override void Dispose( bool disposing ) {
		if( disposing ) {
			if(components != null) components.Dispose();
		}
		base.Dispose( disposing );
	}


	/// Metodo necessario per il supporto della finestra di progettazione. Non modificare
	/// il contenuto del metodo con l'editor di codice.
	private void InitializeComponent() {
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(14, 27);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(390, 14);
			this.progressBar1.Step = 1;
			this.progressBar1.TabIndex = 0;
			// 
			// clsFormProBar
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(416, 73);
			this.Controls.Add(this.progressBar1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "clsFormProBar";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Paghe-Telmatico: Validazione documento xml";
			this.TopMost = true;
			this.ResumeLayout(false);

		}

}
}
