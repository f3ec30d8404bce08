using System;
using System.Reflection;
using System.Windows.Forms;
namespace SolbeLor.SpectanoEngine.Common.Assemblies
{
    public class AssemblyInfo 
    {
        #region Classvariables
        private Assembly assembly;
        private Version assemblyVersion, fileVersion, informationalVersion;
        private string applicationTitle = string.Empty;
        private string description = string.Empty;
        private string productName = string.Empty;
        private string companyName = string.Empty;
        private string copyrightText = string.Empty;
        private string trademark = string.Empty;
        #endregion

        #region Constructors
        public AssemblyInfo() :
          this( ( Assembly.GetEntryAssembly() == null ) ? Assembly.GetExecutingAssembly() : Assembly.GetEntryAssembly() )
        {
        }
        public AssemblyInfo( Assembly assembly )
        {
            if ( assembly == null )
                throw new NullReferenceException();
            this.assembly = assembly;
        }
        #endregion



        public string AssemblyName
        {
            get
            {
                return assembly.GetName().Name;
            }
        }

        public string AssemblyFullName
        {
            get
            {
                return assembly.FullName;
            }
        }

        public Version Version
        {
            get
            {
                if ( assemblyVersion == null )
                {
                    AssemblyVersionAttribute v =
                    GetAttribute<AssemblyVersionAttribute>();
                    if ( v == null )
                    {
                        assemblyVersion = assembly.GetName().Version;
                    }
                    else
                    {
                        assemblyVersion = new Version( v.Version );
                    }
                }
                return assemblyVersion;
            }
        }

        public Version FileVersion
        {
            get
            {
                if ( fileVersion == null )
                {
                    AssemblyFileVersionAttribute v = GetAttribute<AssemblyFileVersionAttribute>();
                    if ( v != null )
                    {
                        fileVersion = new Version( v.Version );
                    }
                    else
                    {
                        fileVersion = Version;
                    }
                }
                return fileVersion;
            }
        }

        public Version InformationalVersion
        {
            get
            {

                if ( informationalVersion == null )
                {
                    AssemblyInformationalVersionAttribute v = GetAttribute<AssemblyInformationalVersionAttribute>();
                    if ( v != null )
                    {
                        string s = v.InformationalVersion ?? string.Empty;
                        int cut = s.IndexOfAny( new[] { '-', '+' } );
                        Version parsed;
                        if ( Version.TryParse( cut >= 0 ? s.Substring( 0, cut ) : s, out parsed ) )
                            informationalVersion = parsed;
                    }
                }

                return informationalVersion;
            }
        }

        public string ModuleName
        {
            get
            {
                return assembly.ManifestModule.Name;
            }
        }

        public string Language
        {
            get
            {
                return assembly.GetName().CultureInfo.DisplayName;
            }
        }

        public string Title
        {
            get
            {
                if ( string.IsNullOrEmpty( applicationTitle ) )
                {
                    AssemblyTitleAttribute v = GetAttribute<AssemblyTitleAttribute>();
                    if ( v != null )
                    {
                        applicationTitle = v.Title;
                    }
                }
                return applicationTitle;
            }
        }

        public string Description
        {
            get
            {
                if ( string.IsNullOrEmpty( description ) )
                {
                    AssemblyDescriptionAttribute v = GetAttribute<AssemblyDescriptionAttribute>();
                    if ( v != null )
                    {
                        description = v.Description;
                    }
                }
                return description;
            }
        }

        public string ProductName
        {
            get
            {
                if ( string.IsNullOrEmpty( productName ) )
                {
                    AssemblyProductAttribute v = GetAttribute<AssemblyProductAttribute>();
                    if ( v != null )
                    {
                        productName = v.Product;
                    }
                }
                return productName;
            }
        }

        public string CompanyName
        {
            get
            {
                if ( string.IsNullOrEmpty( companyName ) )
                {
                    AssemblyCompanyAttribute v = GetAttribute<AssemblyCompanyAttribute>();
                    if ( v != null )
                    {
                        companyName = v.Company;
                    }
                }
                return companyName;
            }
        }

        public string Copyright
        {
            get
            {
                if ( string.IsNullOrEmpty( copyrightText ) )
                {
                    AssemblyCopyrightAttribute v = GetAttribute<AssemblyCopyrightAttribute>();
                    if ( v != null )
                    {
                        copyrightText = v.Copyright;
                    }
                }
                return copyrightText;
            }
        }

        public string Trademark
        {
            get
            {
                if ( string.IsNullOrEmpty( trademark ) )
                {
                    AssemblyTrademarkAttribute v = GetAttribute<AssemblyTrademarkAttribute>();
                    if ( v != null )
                    {
                        trademark = v.Trademark;
                    }
                }
                return trademark;
            }
        }

        public long WorkingSet
        {
            get
            {
                return Environment.WorkingSet;
            }
        }

        public string DirectoryPath
        {
            get
            {
                return System.IO.Path.GetDirectoryName( assembly.Location );
            }
        }

        public string StackTrace
        {
            get
            {
                return Environment.StackTrace;
            }
        }

        public Assembly[] LoadedAssemblies
        {
            get
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }
        }

        private T GetAttribute<T>() where T : Attribute
        {
            object[] values = assembly.GetCustomAttributes( typeof( T ), true );
            if ( values.Length == 0 )
            {
                return default( T );
            }
            return ( T )values[0];
        }
    }
    public static class ApplicationInfo
    {
        static AssemblyInfo appAssemblyInfo = new AssemblyInfo();

        public static string AssemblyName
        {
            get { return appAssemblyInfo.AssemblyName; }
        }

        public static string AssemblyFullName
        {
            get { return appAssemblyInfo.AssemblyFullName; }
        }

        public static Version Version
        {
            get { return appAssemblyInfo.Version; }
        }

        public static Version FileVersion
        {
            get { return appAssemblyInfo.FileVersion; }
        }



        public static string Title
        {
            get { return appAssemblyInfo.Title; }
        }

        public static string Description
        {
            get { return appAssemblyInfo.Description; }
        }

        public static string ProductName
        {
            get { return appAssemblyInfo.ProductName; }
        }

        public static string CompanyName
        {
            get { return appAssemblyInfo.CompanyName; }
        }

        public static string Copyright
        {
            get { return appAssemblyInfo.Copyright; }
        }

        public static string Trademark
        {
            get { return appAssemblyInfo.Trademark; }
        }


        public static long WorkingSet
        {
            get { return appAssemblyInfo.WorkingSet; }
        }

        public static string DirectoryPath
        {
            get { return appAssemblyInfo.DirectoryPath; }
        }

        public static string StackTrace
        {
            get { return appAssemblyInfo.StackTrace; }
        }

        public static string LocalUserDataPath
        {
            get { return System.IO.Directory.GetParent( Application.LocalUserAppDataPath ).FullName; }
        }

        public static string UserDataPath
        {
            get { return System.IO.Directory.GetParent( Application.UserAppDataPath ).FullName; }
        }

        public static Assembly[] LoadedAssemblies
        {
            get { return appAssemblyInfo.LoadedAssemblies; }
        }

    }
}
