/*
 * Replicates one Oracle task from a master host to a backup host over TCP. The constructor reads
 * the task's ini file and builds a single OracleDbStruct from its SourceData entry. SyncWork then
 * connects to the backup, asks it to stop its Oracle service, and empties a per-task cache folder
 * under log. It registers the database directories with the shared PublicDriverClass monitor,
 * copies and sends every database file, then keeps sending numbered .ql files that appear in the
 * cache. InterrupProcess is polled between steps, and cnn.allbreak_Sig equal to 1 ends every loop;
 * the monitor registrations are removed on both normal and exceptional exit.
 */
using System.Collections;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System;
using System.Threading;
using System.Net.Sockets;
using sytemex;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Management;
using PublicCoreDriver;

namespace lanleTec {
	public class OracleSyncClass {
		private string yqname;
		private string masterip;
		private string remoteip;
		private string port;
		private string remoteDbSavePath;
		private string dbuser;
		private string dbpwd;
		private string dbpath;
		private string dbname;
		/// <summary>
		/// Holds exactly one entry, added by the constructor; SyncWork reads index 0, and its loop
		/// over the list runs once.
		/// </summary>
		private ArrayList dbStructList = new ArrayList();
		private Tran_Client TranClient = new Tran_Client();
		private Public_Function buff_process = new Public_Function();
		private cnn PublicCnn = new cnn();
		private PublicServerClass _PublicServerClass = new PublicServerClass();
		private PublicDriverClass _publicDriverClass = null;
		private LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();
		private WindowsServiceClass _windowsSevice = new WindowsServiceClass();
		private SQLServerDBClass sqldbclass = new SQLServerDBClass();

		/// <summary>
		/// Cache folder for this task, ending in a backslash, so file names are appended to it
		/// directly.
		/// </summary>
		private string qltmpFilePath = "";
		public OracleSyncClass(string _yqname) {
			yqname = _yqname;
			// The folder must exist before SyncWork lists it and before _SendIncrFilesData scans
			// it for .ql files.
			if(!Directory.Exists(System.Windows.Forms.Application.StartupPath + @"\log\" + yqname)) {
				Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + @"\log\" + yqname);
			}
			qltmpFilePath = System.Windows.Forms.Application.StartupPath+@"\log\"+yqname+@"\";
			masterip = IniFile.LyIniReadValue("Master", "MasterIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
			remoteip = IniFile.LyIniReadValue("Remote", "BackUpIP", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
			port = IniFile.LyIniReadValue("Remote", "BackUpPort", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
			dbuser = IniFile.LyIniReadValue("Master", "User", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
			dbpwd = IniFile.LyIniReadValue("Master", "Pwd", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
			remoteDbSavePath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
			string Master_Sourcedata = IniFile.LyIniReadValue("Master", "SourceData", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
			string[] burstTasks;
			OracleDbStruct dbstruct;
			// SourceData is split on "[*1sp1*]", and the second part is split again on "[*2sp2*]",
			// keeping its first piece. For "A[*1sp1*]B[*2sp2*]C" the struct gets "A" and "B".
			// Fewer than two parts throw IndexOutOfRangeException from the constructor.
			burstTasks = Master_Sourcedata.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.RemoveEmptyEntries);
			dbstruct = new OracleDbStruct(masterip, dbuser, dbpwd, burstTasks[0].Trim(), burstTasks[1].Trim().Split(new string[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim());
			dbStructList.Add(dbstruct);
		}
		/// <summary>
		/// 备机同步位置
		/// </summary>
		public void SyncWork() {
			try {
				LogProcess.LogProcessWork(yqname, "主机:" + masterip + "正在连接备机:" + remoteip.Trim() + "...");
				OracleDbStruct dbstruct = (OracleDbStruct)dbStructList[0];
				// Success is judged by Client.Connected rather than by an exception, so a failed
				// connect falls through to the "失败" log at the end.
				TcpClient TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
				NetworkStream Nstream = TcClient.Client.Connected ? TcClient.GetStream() : null;
				if(TcClient.Client.Connected == true) {
					LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "成功!");
					LogProcess.LogProcessWork(yqname, " 备机正关闭OracleService" + dbstruct.dbname.Trim() + "服务...");
					// The reply to the ServiceStop request is only logged; sync goes on whatever
					// the backup answers.
					string _response = TranClient.Get_Info(TcClient, PublicCnn.FormatTitleInfo("[ServiceStop]", yqname + "#OracleService" + dbstruct.dbname.Trim()));
					LogProcess.LogProcessWork(yqname, " " + _response);

					LogProcess.LogProcessWork(yqname, "主机:正在关闭Oracle服务!");
					//清除缓存
					if(dbStructList.Count > 0) {
						//清除缓存
						LogProcess.LogProcessWork(yqname, " 开始清理缓存...");
						// Every file left in the cache is deleted; a file that cannot be deleted
						// is logged and skipped, not fatal.
						string[] Qlfile_array = Directory.GetFiles(qltmpFilePath);
						for(int i = 0; i < Qlfile_array.Length; i++) {
							try {
								FileInfo f = new FileInfo(Qlfile_array[i]);
								f.Delete();
							} catch(Exception _err) {
								LogProcess.LogProcessWork(yqname, " 清理缓存出现错误(" + _err.Message + ").");
							}
						}
						LogProcess.LogProcessWork(yqname, " 清理缓存完成.");
						//设置监控目录
						dbstruct = (OracleDbStruct)dbStructList[0];
						// dbpathFile lists directories separated by "*". Each one is added to the
						// static monitor lists with the cache folder as its save path, and Update
						// is called after each addition. The same split is undone after the send
						// loop and in the catch block.
						string[] temppaths = dbstruct.dbpathFile.Split(new string[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
						for(int i = 0; i < temppaths.Length; i++) {
							PublicDriverClass.PathCount++;
							PublicDriverClass.MonitorPath.Add(temppaths[i]);
							PublicDriverClass.SavePath.Add(qltmpFilePath);
							PublicDriverClass.Update();
						}
					}
					//发送监控数据信息
					for(int i = 0; i < dbStructList.Count; i++) {
						if(cnn.allbreak_Sig == 1) {
							break;
						}
						dbstruct = (OracleDbStruct)dbStructList[i];
						string[] pathlist = dbstruct.dbpathFile.Split(new string[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
						for(int p = 0; p < pathlist.Length; p++) {
							string path = pathlist[p];
							if(path.Trim() != "") {
								// The whole directory is copied again until every file's send
								// reports "true" (a file whose ten sends all fail ends the pass); a
								// folder with no files counts as copied. The loop also ends on stop or
								// allbreak_Sig.
								while(true) {
									if(cnn.allbreak_Sig != 1) {
										if(InterrupProcess() == true) {
											DirectoryInfo DirDir = new DirectoryInfo(path.Trim());
											FileInfo[] files = DirDir.GetFiles();
											if(files.Length == 0) {
												_response = "true";
											}
											foreach(FileInfo f in files) {
												if(cnn.allbreak_Sig != 1) {
													if(InterrupProcess() == true) {
														LogProcess.LogProcessWork(yqname, " 正在缓冲数据库文件" + f.FullName.Trim());
														// The file is copied into the cache first and the
														// cached copy is sent. The original full path is
														// passed as SendFile's last argument.
														TelveNor.QYMLIDLL_USE.copyf(f.FullName.Trim(), qltmpFilePath + f.Name.Trim(), "COPY_KEY_PLACEHOLDER");
														LogProcess.LogProcessWork(yqname, " 缓冲数据库文件" + f.FullName.Trim() + "完成!");
														//发送获取文件请求								
														for(int av = 0; av < 10; av++) {
															if(cnn.allbreak_Sig != 1) {
																if(InterrupProcess() == true) {
																	LogProcess.LogProcessWork(yqname, " 正在传输数据库文件" + f.FullName.Trim());
																	try {
																		buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "while"));
																	} catch { }
																	_response = TranClient.SendFile(TcClient, Nstream, qltmpFilePath + f.Name.Trim(), f.FullName.Trim());
																	LogProcess.LogProcessWork(yqname, " 传输数据库文件" + f.FullName + "(" + _response.Replace("true", "成功") + ")!");
																	if(_response.Trim() == "true") {
																		if(File.Exists(qltmpFilePath + f.Name) == true) {
																			try {
																				File.Delete(qltmpFilePath + f.Name);
																			} catch { }
																		}
																		break;
																	}
																	if(TcClient.Client.Connected == false) {
																		LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 发生网络中断!正在重新连接备机 " + remoteip + "...");
																		//重连
																		TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
																		if(TcClient.Client.Connected == true) {
																			Nstream = TcClient.GetStream();
																			LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 成功!");
																		} else {
																			LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
																		}
																	}
																} else {
																	break;
																}
															} else {
																break;
															}
														}
														// After ten failures the rest of the folder is
														// abandoned, and the enclosing while starts the
														// folder again from its first file.
														if(_response.Trim() != "true") {
															break;
														}
													} else {
														break;
													}
												} else {
													break;
												}
											}
											if(_response.Trim() == "true") {
												break;
											}
										} else {
											break;
										}
									} else {
										break;
									}
								}
							}
						}
					}

					//发送数据文件头信息
					while(true) {
						if(cnn.allbreak_Sig == 1) {
							break;
						}
						try {
							if(InterrupProcess() == false) {
								break;
							}
							_SendIncrFilesData(qltmpFilePath, TcClient, Nstream, remoteDbSavePath);
							// A broken link is checked after each batch; unsent .ql files stay in
							// the cache and are retried on the next pass.
							if(TcClient.Client.Connected == false) {
								cnn.write_log("主机:" + masterip + " 正在重新连接备机 " + remoteip + "...");
								LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 正在重新连接备机 " + remoteip + "...");
								//重连
								TcClient = TranClient.ConnectNet(remoteip.Trim(), port.Trim());
								if(TcClient.Client.Connected == true) {
									Nstream = TcClient.GetStream();
									LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 成功!");
								} else {
									LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 重新连接备机 " + remoteip + " 失败!");
								}
							}
						} catch(Exception _e) {
							LogProcess.LogProcessWork("主机:" + masterip + " " + _e.Message + "..");
						}
						System.Threading.Thread.Sleep(200);
					}
					// Unregisters each monitored directory and its save path so the shared driver
					// stops writing into this task's cache.
					dbstruct = (OracleDbStruct)dbStructList[0];
					string[] stoppaths = dbstruct.dbpathFile.Split(new string[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
					for(int i = 0; i < stoppaths.Length; i++) {
						PublicDriverClass.PathCount--;
						PublicDriverClass.MonitorPath.Remove(stoppaths[i]);
						PublicDriverClass.SavePath.Remove(qltmpFilePath);
						PublicDriverClass.Update();
					}
					LogProcess.LogProcessWork(yqname, " 主机:" + masterip + " 已停止!");
					_PublicServerClass.YqState(yqname, "f");
				} else {
					LogProcess.LogProcessWork(yqname, "主机:" + masterip + "连接备机:" + remoteip.Trim() + "失败!");
				}
			} catch(Exception e) {
				// Mirrors the unregistering on normal exit so an aborted run does not leave its
				// directories in the shared monitor lists.
				OracleDbStruct dbstruct = (OracleDbStruct)dbStructList[0];
				string[] temppaths = dbstruct.dbpathFile.Split(new string[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
				for(int i = 0; i < temppaths.Length; i++) {
					PublicDriverClass.PathCount--;
					PublicDriverClass.MonitorPath.Remove(temppaths[i]);
					PublicDriverClass.SavePath.Remove(qltmpFilePath);
					PublicDriverClass.Update();
				}
				LogProcess.LogProcessWork(yqname, "主机:" + masterip + "意外中断!" + e.Message);
			}
			_PublicServerClass.YqState(yqname, "f");
		}
		/// <summary>
		/// 中断引擎线程
		/// </summary>
		/// <returns></returns>
		private bool InterrupProcess() {
			// Returns true for "start" or any unrecognised state, and false for "stop". "suspend"
			// sleeps one second and polls again, so the caller blocks until the state changes. If
			// allbreak_Sig is set first, or during a suspend, the result is false. An exception
			// from GetYqState is logged and also yields false.
			bool _masterstate = false;
			try {
				while(true) {
					if(cnn.allbreak_Sig == 1) {
						break;
					}
					string datasync_state = _PublicServerClass.GetYqState(yqname.Trim());
					if(datasync_state == "stop") {
						_masterstate = false;
						break;
					} else if(datasync_state == "start") {
						_masterstate = true;
						break;
					} else if(datasync_state == "suspend") {
						_masterstate = false;
					} else {
						_masterstate = true;
						break;
					}
					Thread.Sleep(1000);
				}
			} catch(Exception ee) {
				LogProcess.LogProcessWork(yqname, " 备机:" + masterip + " 检测引擎状态错误(" + ee.Message + ")...");
			}
			return _masterstate;
		}
		/// <summary>
		/// 发送增量数据文件
		/// </summary>
		/// <param name="LocalPath"></param>
		/// <param name="TcClient"></param>
		/// <param name="Nstream"></param>
		/// <param name="SavePath"></param>
		private void _SendIncrFilesData(string LocalPath, TcpClient TcClient, NetworkStream Nstream, string SavePath) {
			string targetresultinfo = "";
			try {
				DirectoryInfo mfolder = new DirectoryInfo(LocalPath);
				// Cache files are named by an integer, as in "12.ql". They are sorted as numbers
				// so 2.ql goes before 10.ql, where a string sort would send 10.ql first. A name
				// that is not an integer makes Convert.ToInt32 throw, and the catch below skips
				// the whole batch.
				FileInfo[] files = mfolder.GetFiles("*.ql");
				ArrayList FileNList = new ArrayList();
				foreach(FileInfo f in files) {
					FileNList.Add(Convert.ToInt32(f.Name.Replace(".ql", "").Trim()));
				}
				FileNList.Sort();
				for(int i = 0; i < FileNList.Count; i++) {
					string FilePath = LocalPath.Trim() + @"\" + FileNList[i].ToString() + ".ql";
					string FileName = FileNList[i].ToString() + ".ql";
					if(cnn.allbreak_Sig != 1) {
						// The header is tagged "sqlserver", and the file is stored as
						// SavePath\N.ql on the backup. The first failure stops the batch, so later
						// files wait in order for the next call. A sent file is deleted so it is
						// not sent twice.
						buff_process.Send_tcpc_Client(TcClient, 10000, PublicCnn.FormatTitleInfo("[RequestReceiveFile]", "sqlserver"));
						targetresultinfo = TranClient.SendFile(TcClient, Nstream, FilePath, SavePath + @"\" + FileName);
						LogProcess.LogProcessWork(yqname, "主机:" + masterip + "已检测到新数据正在同步中(" + targetresultinfo.Replace("true", "成功") + ")...");
						if(targetresultinfo != "true") {
							break;
						} else {
							try {
								File.Delete(FilePath);
							} catch {
							}
						}
					} else {
						break;
					}
				}
			} catch(Exception _ee) {
				LogProcess.LogProcessWork(yqname, "主机:" + masterip + " 数据同步中发生错误(" + _ee.Message + ")...");
			}
		}
	}
}
