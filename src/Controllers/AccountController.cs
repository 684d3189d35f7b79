/*
 * Handles technician sign-in and sign-out, either with a typed user name and password or through
 * Windows authentication. The GET LogIn action may try a silent Windows login from a cookie
 * through AttemptWindowsAuthentication; otherwise it fills view data and renders the desktop or
 * mobile login view. The POST LogIn action first lets TryGetWindowsAuthCredentialsFromLoginScreen
 * map a typed domain account to a technician login and domain user, then calls AttemptLogin.
 * AttemptLogin opens the client session, stores the technician info and signs in through forms
 * authentication. It returns null on success and an error object otherwise, and failed
 * silent-login details reach the next login view through TempData.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Configuration;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Business.Administration;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.SessionManagement;
using TrackIt.Core.Security;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
	[HandleError]
	public class AccountController : TrackItWebController
	{
		#region Constants

		/// <summary>
		/// The cookie named here carries the SID, UserName and WindowsAuthIsDisabled subkeys that
		/// the GET LogIn action and AttemptWindowsAuthentication read.
		/// </summary>
		private const string WindowsAuthenticationCookieName = "TrackItWebWindowsAuth";
		private const string SidCookiePropertyName = "SID";
		private const string LoginCookiePropertyName = "UserName";
		private const string WindowsAuthIsDisabledCookiePropertyName = "WindowsAuthIsDisabled";
		private const string StartPathQueryStringParameterName = "startPath";
		private const string ShowErrorsQueryStringParameterName = "showErrors";
		private const string BypassWindowsAuthenticationQueryStringParameter = "bypassWindowsAuthentication";
		private const string TechnicianWindowsAuthenticationConfigSectionName = "TechnicianWindowsAuthentication";
		private const string WindowsAuthenticationEnabledConfigParam = "windowsAuthenticationEnabled";
		private const string OnlineHelpPlaceHolder = "{onlineHelp}";
		#endregion

		#region Methods

		/// <summary>
		/// Only a windowsAuthenticationEnabled value equal to "true", ignoring case, enables the
		/// feature; a missing parameter counts as disabled.
		/// </summary>
		private bool IsWindowsAuthenticationEnabled()
		{
			ConfigurationSection windowsAuthenticationSection = TrackIt.Core.Security.Security.Configuration.GetSubsection(TechnicianWindowsAuthenticationConfigSectionName);
			StringConfigurationParameter technicianWindowsAuthenticationEnabledParameter = windowsAuthenticationSection.GetStringParameter(WindowsAuthenticationEnabledConfigParam);
			return technicianWindowsAuthenticationEnabledParameter != null && string.Compare(technicianWindowsAuthenticationEnabledParameter.Value, "true", true) == 0;
		}

		#endregion
		#region TrackItWebController Members

		protected override TrackIt.Application.Web.Framework.Mvc.TrackItControllerService CreateService()
		{
			return new TrackIt.Application.Web.Base.Controllers.AccountControllerServiceBase((TrackIt.Application.Web.Base.Controllers.TrackItController)this);
		}
		#endregion
		#region Controller Properties

		/// <summary>
		/// The cast relies on CreateService, which returns an AccountControllerServiceBase.
		/// </summary>
		protected TrackIt.Application.Web.Base.Controllers.AccountControllerServiceBase Service
		{
			get { return (TrackIt.Application.Web.Base.Controllers.AccountControllerServiceBase)base.Service; }
		}

		#endregion

		#region Actions

		public ActionResult LogIn()
		{
			// This is computed outside the try block so that the catch block can still choose the
			// mobile or desktop startup error view.
			bool isMobile = this.IsMobile();
			try
			{
				var trackItWebConfiguration = this.GetTrackItWebConfiguration(false);
				bool windowsAuthenticationEnabled = this.IsWindowsAuthenticationEnabled();
				bool isAutoLoginEnabled = trackItWebConfiguration.IsAutoLoginEnabled;
				if (!isMobile)
				{
					string startPath = this.Request.QueryString[StartPathQueryStringParameterName];
					var bypassWindowsAuth = TrackItBaseController.GetRequestParam<bool>(this.Request, BypassWindowsAuthenticationQueryStringParameter, false);
					bool windowsAuthAttempted = false;

					if (windowsAuthenticationEnabled && !bypassWindowsAuth)
					{
						var windowsAuthCookie = this.Request.Cookies.Get(WindowsAuthenticationCookieName);
						// The mere presence of the cookie counts as an attempt, even when the
						// cookie says the feature is disabled.
						windowsAuthAttempted = windowsAuthCookie != null;
						if (windowsAuthAttempted)
						{
							string authDisabled = windowsAuthCookie[WindowsAuthIsDisabledCookiePropertyName];
							if (string.Compare(authDisabled, "true", StringComparison.OrdinalIgnoreCase) == 0)
							{
								Utility.Common.Logging.Log.Warn("Windows authentication is disabled on the TrackItWeb\\Login web application.");
							}
							else
							{
								var loginError = this.AttemptWindowsAuthentication(windowsAuthCookie);
								// A null result from AttemptLogin means the session opened; any
								// other value is an error object, and the login page is shown
								// instead.
								if (loginError == null)
								{
									return this.RedirectToAction("Main", "Application", new { startPath });
								}
							}
						}
					}
					this.ViewData["IsWindowsAuthenticationEnabled"] = windowsAuthenticationEnabled;
					// Example: auto-login on, Windows authentication on, no bypass and no cookie
					// gives true; once a cookie has been seen the flag is false, so the view is
					// not asked to start another automatic Windows login.
					this.ViewData["IsAutoLoginUsingWindowsAuthenticationEnabled"] = isAutoLoginEnabled && windowsAuthenticationEnabled && !bypassWindowsAuth && !windowsAuthAttempted;
					this.ViewData["StartPath"] = startPath;
				}

				// A null in an interpolation renders as empty, so desktop uses "UIMetadata" and
				// "UIFieldIdsInUse.txt" while mobile uses "UIMetadataMobile" and
				// "UIFieldIdsInUseMobile.txt".
				Service.PrepareUIMetadata($"UIMetadata{(isMobile ? "Mobile" : null)}", $"UIFieldIdsInUse{(isMobile ? "Mobile" : null)}.txt");

				ViewBag.License = GetLicenseInfo();
				// The mobile view is returned before TempData is read, so it never shows the
				// already-logged-in or error details.
				if (isMobile)
					return View("LogInMobile");

				// These TempData entries are written by AttemptWindowsAuthentication when a silent
				// login fails.
				if (TempData.ContainsKey("IsAlreadyLoggedIn"))
				{
					ViewBag.IsAlreadyLoggedIn = TempData["IsAlreadyLoggedIn"];
					ViewBag.ComputerName = TempData["ComputerName"];
					ViewBag.TechnicianLogin = TempData["TechnicianLogin"];
					ViewBag.DomainUser = TempData["DomainUser"];
				}
				if (TempData.ContainsKey("ErrorMessage"))
				{
					ViewBag.ErrorMessage = TempData["ErrorMessage"];
				}

				SessionHelper.ClientOpenedTabs = TrackItBaseController.GetRequestParam<string>(this.Request, "tabs", null);
				return View("LogIn");
			}
			catch (Exception ex)
			{
				// Any failure here, including reading configuration, ends on the startup error
				// view with the exception message.
				Utility.Common.Logging.Log.Error(ex, "Application startup failed");
				ViewBag.ExceptionMessage = ex.Message;
				return View(isMobile ? "StartupErrorMobile" : "StartupError");
			}
		}

		/// <summary>
		/// Request validation is turned off for this action, so field values such as passwords
		/// containing markup characters are accepted.
		/// </summary>
		[AcceptVerbs(HttpVerbs.Post)]
		[ValidateInput(false)]
		public JsonResult LogIn(
			string userName, 
			string password,
			string domainUser,
			bool closeExistingSession,
			bool rememberMe,
			string returnUrl,
			bool isMobile = false)
		{
		    // May replace userName and domainUser with the technician login and domain user found
		    // by SID.
		    bool isWindowsAuthenticated = this.TryGetWindowsAuthCredentialsFromLoginScreen(ref userName, password, ref domainUser);
			// The domain user is passed only when the Windows credentials checked out; otherwise
			// the typed name and password go through credential-based login.
			var returnObj = this.AttemptLogin(userName, password, isWindowsAuthenticated ? domainUser : null, closeExistingSession, rememberMe, false);
			return this.JsonSuccessResult(returnObj);
		}


		public RedirectToRouteResult LogOut()
		{
			this.DoLogOut();
			// The isMobile and logOff values travel as route values to the GET LogIn action.
			return this.RedirectToAction("LogIn", "Account", new { isMobile = this.IsMobile(), logOff = true });
		}

		protected TrackIt.Core.BOM.Administration.TechnicianInfo GetTechnicianInfo(string login)
		{
			// The finally block closes the variable, which by then holds the session returned by
			// Connect.
			DBSession session = DBSession.OpenNew(this.ClientCredentials);
			try
			{
				using (session = session.Connect())
				{
					using (TrackIt.Business.Administration.Administration administration = TrackIt.Business.Administration.AdministrationFactory.GetInstance(this.ClientCredentials))
					{
						return administration.GetTechnicianInfoByLogin(session, login);
					}
				}
			}
			finally
			{
				if (session != null)
				{
					session.Close();
				}
			}
		}

		/// <summary>
		/// Expires the cookie first so it is used once, resolves the technician login and domain
		/// user from the cookie's SID, and logs in without a password. Failed lookups only log
		/// warnings, and AttemptLogin then decides the outcome.
		/// </summary>
		private object AttemptWindowsAuthentication(HttpCookie windowsAuthCookie)
		{
			object loginResult = null;
			string sid = windowsAuthCookie[SidCookiePropertyName];
			string login = windowsAuthCookie[LoginCookiePropertyName];
			bool showErrors = TrackItBaseController.GetRequestParam<bool>(this.Request, ShowErrorsQueryStringParameterName, false);

			string domainUser = null;
			string technicianLogin = null;

			// killing cookie
			this.Response.SetCookie(new HttpCookie(WindowsAuthenticationCookieName)
			{
				Value = string.Empty, 
				Expires = DateTime.Now.AddDays(-1)
			});

			using (var admin = AdministrationFactory.GetInstance(null))
			{
				if (!admin.TryGetTechnicianDomainUserBySid(sid, out domainUser))
				{
					Utility.Common.Logging.Log.Warn("The domain name for Technician with windows account name {0} could not found be found by SID {1}.", login, sid);
				}

				if (!admin.TryGetTechnicianLoginBySid(sid, out technicianLogin))
				{
					Utility.Common.Logging.Log.Warn("The login for Technician with windows account name {0} could not found be found by SID {1}.", login, sid);
				}
			}

			// rememberMe is always true here. If no technician login was found, AttemptLogin skips
			// session opening and returns its error object.
			loginResult = this.AttemptLogin(technicianLogin, null, domainUser, false, true, showErrors);
			if (loginResult == null)
			{
				// After a successful login, a stored domain user that differs from the cookie's
				// account name is only logged.
				if (domainUser != login)
				{
					Utility.Common.Logging.Log.Warn("Technician {0} has incorrect windows account name {1}, it should be {2}", this.SessionHelper.TechnicianInfo.Name, login, domainUser);
				}
			}
			else
			{
				// AttemptLogin returns an anonymous object, so its properties are read by
				// reflection under the names it uses.
				string errorMessage = (string) loginResult.GetType().GetProperty("errorMessage").GetValue(loginResult, null);
				bool isAlreadyLoggedIn = (bool) loginResult.GetType().GetProperty("isAlreadyLoggedIn"). GetValue(loginResult, null);
				string computerName = (string) loginResult.GetType().GetProperty("computerName"). GetValue(loginResult, null);
				this.TempData["ErrorMessage"] = errorMessage;
				this.TempData["IsAlreadyLoggedIn"] = isAlreadyLoggedIn;
				this.TempData["ComputerName"] = computerName;
				this.TempData["TechnicianLogin"] = technicianLogin;
				this.TempData["DomainUser"] = string.IsNullOrEmpty(domainUser) ? domainUser : domainUser.Contains("\\") ? domainUser.Replace("\\", "\\\\") : domainUser;
			}

			return loginResult;
		}

		/// <summary>
		/// Works only when Windows authentication and pass-through are both enabled, the name is
		/// not empty, and either a default pass-through domain is set or the name contains a
		/// backslash. It returns true only when the Windows credentials validate.
		/// </summary>
		private bool TryGetWindowsAuthCredentialsFromLoginScreen(
			ref string userName,
			string password,
			ref string domainUser)
		{
			bool isSuccess = false;
			bool isWindowsAuthenticationEnabled = this.IsWindowsAuthenticationEnabled();
			var trackItWebConfiguration = this.GetTrackItWebConfiguration(false);
			bool isPassThroughEnabled = trackItWebConfiguration.IsPassThroughEnabled;
			string defaultPassThroughDomain = trackItWebConfiguration.PassThroughDomain;
			if (isWindowsAuthenticationEnabled)
			{
				if (isPassThroughEnabled)
				{
					if (!string.IsNullOrEmpty(userName) && (defaultPassThroughDomain != null || userName.Contains("\\")))
					{
						string windowsAccountName = null;
						string domainName = null;
						string login = null;
						string userLogin = null;
						if (userName.Contains("\\"))
						{
							windowsAccountName = userName;
							string[] login_parsed = windowsAccountName.Split('\\');
							domainName = login_parsed[0];
							login = login_parsed[1];
						}
						else
						{
							domainName = defaultPassThroughDomain;
							login = userName;
							windowsAccountName = string.Format(@"{0}\{1}", domainName, login);
						}

						bool authenticated = this.Service.AreWindowsPassThroughCredentialsValid(domainName, login, password);

						// On invalid credentials userName and domainUser stay as given, and the
						// caller falls back to credential-based login.
						if (authenticated)
						{
							isSuccess = true;

							string sid;
							if (this.Service.TryGetSidFromPassThroughWindowsAuthCredentials(domainName, login, password, out sid))
							{
								using (var admin = AdministrationFactory.GetInstance(null))
								{
									// If no domain user is stored for the SID, the typed Windows
									// account name is used instead.
									if (!admin.TryGetTechnicianDomainUserBySid(sid, out domainUser))
									{
										Utility.Common.Logging.Log.Warn("The domain name for Technician with windows account name {0} could not found be found by SID {1}.", userName, sid);
										domainUser = windowsAccountName;
									}

									// userName is replaced only when a technician login is mapped
									// to the SID; otherwise the typed name stays.
									if (!admin.TryGetTechnicianLoginBySid(sid, out userLogin))
									{
										Utility.Common.Logging.Log.Warn("The login for Technician with windows account name {0} could not found be found by SID {1}.", userName, sid);
									}
									else
									{
                                        userName = userLogin;
									}
								}
							}
							else
							{
                                Utility.Common.Logging.Log.Warn("Unable to get the SID for windows account name {0}", userName);
								domainUser = windowsAccountName;
							}
						}
					}
				}
			}

			return isSuccess;
		}

		/// <summary>
		/// Returns null on success, or an object with errorMessage, isAlreadyLoggedIn and
		/// computerName on failure.
		/// </summary>
		private object AttemptLogin(
			string userName, 
			string password,
			string domainUserName,
			bool closeExistingSession,
			bool rememberMe,
			bool showWindowsAuthenticationErrors)
		{
			bool isSuccess = false;
			bool isAlreadyLoggedIn = false;

			// A non-empty domain user selects Windows authentication with no password; otherwise
			// credential authentication uses the password.
			bool AttemptDomainLogin = !string.IsNullOrEmpty(domainUserName);

			string computerName = null;
			string loginErrorMessage = base.Localizer.GetLabelLocalized(8493);
			// Windows logins without showWindowsAuthenticationErrors fail with an empty message;
			// the POST action always passes false.
			bool silentFail = AttemptDomainLogin && !showWindowsAuthenticationErrors;

			object returnObj = null;

			var licenseinfo = TrackItWebController.GetLicenseInfo();
			// In the online demo the supplied credentials are replaced by the next demo account,
			// cycling through the range: a last index of 41 gives "Demo0042", and 3000 wraps to
			// "Demo0001".
			if (licenseinfo.IsOnlineDemo)
			{
				if (this.HttpContext.Application["LastDemoUserIndex"] == null)
				{
					this.HttpContext.Application["LastDemoUserIndex"] = 0;
				}
				// The index is read and incremented before the application lock is taken; the lock
				// covers only the write.
				int nextIndex = (int) HttpContext.Application["LastDemoUserIndex"] + 1;
				if (nextIndex > 3000)
				{
					nextIndex = 1;
				}

				userName = String.Format("Demo{0:d4}", nextIndex);
				password = string.Empty;

				this.HttpContext.Application.Lock();
				this.HttpContext.Application["LastDemoUserIndex"] = nextIndex;
				this.HttpContext.Application.UnLock();
				closeExistingSession = true; // no session available yet
				System.Web.HttpBrowserCapabilitiesBase browserCaps = Request.Browser;
				string browser = browserCaps.Browser;
			    // A user agent containing "chrome", in any case, is logged as Chrome whatever the
			    // browser capabilities report.
			    if (Request.UserAgent != null && Request.UserAgent.ToLower().Contains("chrome"))
					browser = "Chrome";
				
                Utility.Common.Logging.Log.InfoForce("User {0} logged in using {1} browser: {2} Version {3}, Platform = {4}",
					userName, browserCaps.Type, browser, browserCaps.Version, browserCaps.Platform);
			}

			// An empty name skips the whole login and falls through to the error object.
			if (!string.IsNullOrEmpty(userName))
			{
				try
				{
					// Reset client cache checksum of technician preferences section. This needs to be done before we open client session because it reads this section.
					using (var configuration = ConfigurationFactory.GetInstance())
					{
						configuration.ResetClientCacheChecksum(ConfigurationLocatorFactory.GetTechnicianPreferencesLocator(userName));
					}
				}
				catch (Exception e)
				{
                    // A failure here is only logged, and the login still goes ahead.
                    Utility.Common.Logging.Log.Error(e, "Failed to reset client cache checksum for user '{0}'", userName);
				}

				try
				{
					using (SessionManagement sessionManagement = SessionManagementFactory.GetInstance())
					{
						LoginInfo logInInfo = null;
						if (AttemptDomainLogin)
						{
							logInInfo = LoginInfoFactory.GetInstance().CreateTechnicianLoginInfo(base.ApplicationName, userName, null, domainUserName, AuthenticationType.WindowsAuthentication);
						}
						else
						{
							logInInfo = LoginInfoFactory.GetInstance().CreateTechnicianLoginInfo(base.ApplicationName, userName, password, AuthenticationType.CredentialBasedAuthentication);
						}

						logInInfo.CloseExistingSession = closeExistingSession;

						// When closeExistingSession is true, an existing session is closed and a
						// new one is opened; otherwise an existing session raises
						// ClientSessionAlreadyOpenedException.
						var session = closeExistingSession ? sessionManagement.CloseExistingAndOpenNewSession(logInInfo) : sessionManagement.OpenSession(logInInfo);

						base.ClientSession = session;
						// The technician is looked up by the login name from the login info rather
						// than by the raw userName.
						this.SessionHelper.TechnicianInfo = this.GetTechnicianInfo(logInInfo.LoginName);

						isSuccess = true;

						// The forms authentication ticket is issued only after the session and
						// technician info are stored, and rememberMe decides whether it persists.
						Service.FormsAuth.SignIn(userName, rememberMe);
					}
				}
				catch (ClientSessionAlreadyOpenedException ex)
				{
					// The other computer's name is returned so that the client can retry with
					// closeExistingSession set.
					isAlreadyLoggedIn = true;
					computerName = ex.ComputerName;
					isSuccess = false;
					loginErrorMessage = base.Localizer[8493];
				}
				catch (Exception ex)
				{
					isSuccess = false;
					loginErrorMessage = base.Localizer[8493];
					Utility.Common.Logging.Log.Error(ex, "Login failed for user '{0}'", userName);
				}
			}

			if (!isSuccess)
			{
				returnObj = new
				{
					errorMessage = silentFail ? "" : loginErrorMessage,
					isAlreadyLoggedIn = isAlreadyLoggedIn,
					computerName = computerName
				};
			}

			return returnObj;
		}

		/// <summary>
		/// Closes the client session, signs out of forms authentication, then clears and abandons
		/// the ASP.NET session.
		/// </summary>
		private void DoLogOut()
		{
			this.CloseClientSession();
			this.Service.FormsAuth.SignOut();
			this.Session.Clear();
			this.Session.Abandon();
		}

		private bool IsMobile()
		{
			bool isMobile;

			// An explicit IsMobile request parameter wins; otherwise a ReturnUrl containing
			// "/application/mobile", a device the browser capabilities mark as mobile, or a
			// matching Android user agent counts as mobile.
			var mobileParam = GetNullableRequestParam<bool>(Request, "IsMobile");
			if (mobileParam.HasValue)
				isMobile = mobileParam.Value;
			else
			{
				var returnUrl = GetRequestParam<string>(Request, "ReturnUrl", null) ?? string.Empty;

				isMobile = returnUrl.ToLowerInvariant().Contains("/application/mobile")
									|| Request.Browser.IsMobileDevice
									|| IsAndroid(Request.UserAgent);
			}

			return isMobile;
		}

		private static bool IsAndroid(string userAgent)
		{
			// The user agent must contain both "Android " and "Mobile"; agents containing "Android
			// 1" or "Android 2.0" are excluded, and tablets whose agent lacks "Mobile" are not
			// counted.
			return !string.IsNullOrWhiteSpace(userAgent)
				&& userAgent.Contains("Android ") && userAgent.Contains("Mobile")
				&& !userAgent.Contains("Android 1")
				&& !userAgent.Contains("Android 2.0");
		}
		#endregion
	}
}
