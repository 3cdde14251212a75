/*
 * Each test runs the ValidaXmlDoc assembly under mono as a separate process, passing it an XML
 * file, a freshly written schema and an output path, then checks the text it writes to that output
 * file. Only the type of the Ore element changes between tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Evsanor.Paghe
{
	// Ogni prova avvia xsdvalid.exe come il programma chiamante, un processo per esecuzione.
	public class ValidaXmlDocTest {
		/// <summary>
		/// TIPO is swapped for the Ore type in each test, so one schema covers the valid, invalid
		/// and broken-schema cases.
		/// </summary>
		private const string schema="<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:paghe' elementFormDefault='qualified'>"
			+"<xs:element name='Dipendenti'><xs:complexType><xs:sequence><xs:element name='Dipendente' maxOccurs='unbounded'><xs:complexType><xs:sequence>"
			+"<xs:element name='Nome' type='xs:string'/><xs:element name='Ore' type='TIPO'/>"
			+"</xs:sequence><xs:attribute name='id' type='xs:int'/></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element></xs:schema>";
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own temp folder and
		/// files never collide.
		/// </summary>
		private readonly string cartella=Directory.CreateDirectory(Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString())).FullName;

		private string Percorso(string nome) {
			return Path.Combine(cartella,nome);
		}
		private Process Avvia(string fileXML, string tipoOre) {
			File.WriteAllText(Percorso("s.xsd"),schema.Replace("TIPO",tipoOre));
			string argomenti=string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\"",
				typeof(ValidaXmlDoc).Assembly.Location,fileXML,Percorso("s.xsd"),Percorso("esito.txt"));
			return Process.Start(new ProcessStartInfo("mono",argomenti){UseShellExecute=false});
		}
		private string Esito(string righe, string tipoOre) {
			File.WriteAllText(Percorso("d.xml"),"<Dipendenti xmlns='urn:paghe'>\n"+righe+"\n</Dipendenti>");
			Process processo=Avvia(Percorso("d.xml"),tipoOre);
			// After 60 s the assertion fails; if the output file is missing, ReadAllText throws
			// instead.
			Assert.True(processo.WaitForExit(60000));
			return File.ReadAllText(Percorso("esito.txt"));
		}

		[Fact]
		public void DocumentoValido() {
			string esito=Esito("<Dipendente id='1'><Nome>Rossi</Nome><Ore>8</Ore></Dipendente>\n"
				+"<Dipendente id='2'><Nome>Bianchi</Nome><Ore>6</Ore></Dipendente>","xs:int");
			Assert.Equal("Documento valido\r\n",esito);
		}
		[Fact]
		public void DocumentoNonValido() {
			string esito=Esito("<Dipendente id='1'><Nome>Rossi</Nome><Ore>otto</Ore></Dipendente>\n"
				+"<Dipendente id='2'><Nome>Bianchi</Nome></Dipendente>","xs:int");
			Assert.DoesNotContain("Documento valido",esito);
			Assert.DoesNotContain("urn:paghe:",esito);
			// 'otto' fails xs:int and Bianchi lacks Ore, so exactly two errors are expected.
			Assert.Contains(" __Ele__ Ore __Val__ otto\n\r__Err1__ Riga=2 Posizione=",esito);
			Assert.Contains(" __Ele__ Nome __Val__ Bianchi\n\r__Err1__ Riga=3 Posizione=",esito);
			Assert.Equal(2,esito.Split(new string[]{"__Err1__"},StringSplitOptions.None).Length-1);
		}
		[Fact]
		public void SchemaConErrore() {
			// Inesistente is not a defined type, so the schema itself is invalid.
			string esito=Esito("<Dipendente id='1'><Nome>Rossi</Nome><Ore>8</Ore></Dipendente>","Inesistente");
			Assert.Contains("__Err1__ Riga=1 Posizione=",esito);
			Assert.Contains("__FineErr1__ Errore nello schema ",esito);
		}
		[Fact]
		public void DocumentoInesistente() {
			Process processo=Avvia(Percorso("manca.xml"),"xs:int");
			// il processo resta in attesa sul messaggio d'errore
			bool terminato=processo.WaitForExit(5000);
			if (!terminato)
				processo.Kill();
			// The process must still be running after 5 s and must not have written an output
			// file.
			Assert.False(terminato);
			Assert.False(File.Exists(Percorso("esito.txt")));
		}
	}
}
