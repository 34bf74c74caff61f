// Stand-in for an accelerator appliance (a device, not rebuilt here): an HTTP server on a loopback
// port that answers what the configurator asks of an appliance. It keeps its server and node
// configuration and its database file in a state folder and answers from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Neurotec.ClusterConfigurator.Model;

namespace Stubs
{
	public class Appliance
	{
		public const string ServerFile = "ServerConfig.txt";
		public const string NodeFile = "NodeConfig.txt";
		public const string DatabaseFile = "database.db";
		private const string VersionGroup = @"(\d+\.\d+)";
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		private static readonly string[] ConfigurationFiles = { ServerFile, NodeFile };
		private static readonly string[] DatabaseFiles = { DatabaseFile };
		private static readonly string Banner = ReadVersionBanner();

		private readonly HttpListener _listener = new HttpListener();
		private readonly string _user;
		private readonly string _password;
		private readonly string _edition;
		private readonly string _version;

		public Appliance(int port, string user, string password, string edition, string version, string stateFolder)
		{
			_user = user;
			_password = password;
			_edition = edition;
			_version = version;
			StateFolder = stateFolder;
			Address = "127.0.0.1:" + port;
			Directory.CreateDirectory(stateFolder);
			_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
		}

		public string StateFolder { get; private set; }

		public string Address { get; private set; }

		public void Start()
		{
			_listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			_listener.Close();
		}

		/// <summary>
		/// The words before the version on the front page, read from the configurator's own version
		/// check, so that the two always agree.
		/// </summary>
		private static string ReadVersionBanner()
		{
			MethodInfo check = typeof(ModelView).GetMethod("CheckAcceleratorVersions", BindingFlags.NonPublic | BindingFlags.Instance);
			byte[] il = check.GetMethodBody().GetILAsByteArray();
			for (int i = 0; i + 4 < il.Length; i++)
			{
				// ldstr takes a user string token, whose top byte is 0x70.
				if (il[i] == 0x72 && il[i + 4] == 0x70)
				{
					string value = check.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
					if (value.Contains(VersionGroup))
					{
						return value.Replace(VersionGroup, string.Empty).Trim();
					}
				}
			}
			throw new InvalidOperationException("The version check has no pattern.");
		}

		private void Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context.Request, context.Response);
				}
				catch (Exception ex)
				{
					Answer(context.Response, 500, ex.Message);
				}
			}
		}

		private void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			if (!IsAuthorized(request.Headers["Authorization"]))
			{
				response.AddHeader("WWW-Authenticate", "Basic realm=\"appliance\"");
				Answer(response, 401, "Unauthorized");
				return;
			}
			string query = request.Url.Query.TrimStart('?');
			switch (request.Url.AbsolutePath)
			{
				case "/":
					Answer(response, 200, string.Format("<html><body><h1>{0} Edition</h1><p>{1} {2}</p></body></html>", _edition, Banner, _version));
					break;
				case "/config.php":
					if (query == "get_server" || query == "get_node")
					{
						Answer(response, 200, ReadState(query == "get_server" ? ServerFile : NodeFile));
					}
					else if (query == "get_settings")
					{
						Answer(response, 200, string.Format("server_type={0}\n", File.Exists(Path.Combine(StateFolder, ServerFile)) ? "s" : "a"));
					}
					else
					{
						Answer(response, 404, "Not found");
					}
					break;
				case "/accelerator.php":
					Dictionary<string, byte[]> files = ReadParts(request);
					WriteState(ServerFile, files["server_file"]);
					WriteState(NodeFile, files["node_file"]);
					Answer(response, 200, "Configuration saved.");
					break;
				case "/download_log.php":
					byte[] archive = Pack(query == "a=5" ? DatabaseFiles : ConfigurationFiles);
					response.ContentType = "application/x-gzip";
					response.OutputStream.Write(archive, 0, archive.Length);
					response.Close();
					break;
				case "/cgi-bin/cfg-restore.cgi":
				case "/cgi-bin/db-restore.cgi":
					string[] names = request.Url.AbsolutePath.Contains("db") ? DatabaseFiles : ConfigurationFiles;
					Dictionary<string, byte[]> restored = Unpack(ReadParts(request)["file"]);
					foreach (string name in names)
					{
						byte[] content;
						WriteState(name, restored.TryGetValue(name, out content) ? content : new byte[0]);
					}
					Answer(response, 200, "Restore successful completed.");
					break;
				default:
					Answer(response, 404, "Not found");
					break;
			}
		}

		private bool IsAuthorized(string header)
		{
			if (header == null || !header.StartsWith("Basic "))
			{
				return false;
			}
			string credentials = Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6)));
			return credentials == _user + ":" + _password;
		}

		private static void Answer(HttpListenerResponse response, int status, string text)
		{
			byte[] body = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = "text/html; charset=utf-8";
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		private string ReadState(string name)
		{
			string path = Path.Combine(StateFolder, name);
			return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
		}

		/// <summary>
		/// An empty file removes the state file: an additional accelerator holds no server
		/// configuration.
		/// </summary>
		private void WriteState(string name, byte[] content)
		{
			string path = Path.Combine(StateFolder, name);
			if (content.Length == 0)
			{
				File.Delete(path);
			}
			else
			{
				File.WriteAllBytes(path, content);
			}
		}

		/// <summary>
		/// The parts of a multipart/form-data body by name. Bytes are read as Latin-1 so binary
		/// parts come back unchanged; a missing closing boundary is accepted.
		/// </summary>
		private static Dictionary<string, byte[]> ReadParts(HttpListenerRequest request)
		{
			string boundary = "--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9);
			string body;
			using (StreamReader reader = new StreamReader(request.InputStream, Latin1))
			{
				body = reader.ReadToEnd();
			}
			Dictionary<string, byte[]> parts = new Dictionary<string, byte[]>();
			foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
			{
				int headerEnd = part.IndexOf("\r\n\r\n");
				Match name = Regex.Match(part, "name=\"([^\"]*)\"", RegexOptions.IgnoreCase);
				if (headerEnd < 0 || !name.Success || name.Index > headerEnd)
				{
					continue;
				}
				string content = part.Substring(headerEnd + 4);
				if (content.EndsWith("\r\n"))
				{
					content = content.Substring(0, content.Length - 2);
				}
				parts[name.Groups[1].Value] = Latin1.GetBytes(content);
			}
			return parts;
		}

		/// <summary>
		/// A tar.gz archive of the named state files that exist.
		/// </summary>
		private byte[] Pack(string[] names)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
				{
					foreach (string name in names.Where(x => File.Exists(Path.Combine(StateFolder, x))))
					{
						byte[] data = File.ReadAllBytes(Path.Combine(StateFolder, name));
						byte[] header = new byte[512];
						Encoding.ASCII.GetBytes(name).CopyTo(header, 0);
						Encoding.ASCII.GetBytes("0000644\0" + "0000000\0" + "0000000\0").CopyTo(header, 100);
						Encoding.ASCII.GetBytes(Convert.ToString(data.Length, 8).PadLeft(11, '0') + "\0").CopyTo(header, 124);
						Encoding.ASCII.GetBytes(Convert.ToString(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 8).PadLeft(11, '0') + "\0").CopyTo(header, 136);
						Encoding.ASCII.GetBytes("        0").CopyTo(header, 148);
						Encoding.ASCII.GetBytes("ustar\0" + "00").CopyTo(header, 257);
						Encoding.ASCII.GetBytes(Convert.ToString(header.Sum(x => x), 8).PadLeft(6, '0') + "\0").CopyTo(header, 148);
						gzip.Write(header, 0, header.Length);
						gzip.Write(data, 0, data.Length);
						gzip.Write(new byte[(512 - data.Length % 512) % 512], 0, (512 - data.Length % 512) % 512);
					}
					gzip.Write(new byte[1024], 0, 1024);
				}
				return output.ToArray();
			}
		}

		private static Dictionary<string, byte[]> Unpack(byte[] archive)
		{
			byte[] tar;
			using (GZipStream gzip = new GZipStream(new MemoryStream(archive), CompressionMode.Decompress))
			using (MemoryStream output = new MemoryStream())
			{
				gzip.CopyTo(output);
				tar = output.ToArray();
			}
			Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
			for (int position = 0; position + 512 <= tar.Length && tar[position] != 0;)
			{
				string name = Encoding.ASCII.GetString(tar, position, 100).TrimEnd('\0');
				int size = Convert.ToInt32(Encoding.ASCII.GetString(tar, position + 124, 12).Trim('\0', ' '), 8);
				byte[] data = new byte[size];
				Array.Copy(tar, position + 512, data, 0, size);
				files[Path.GetFileName(name)] = data;
				position += 512 + (size + 511) / 512 * 512;
			}
			return files;
		}
	}
}
