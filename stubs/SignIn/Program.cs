// Stand-in for the product's sign-in, which hands the mobile app its bearer token: prints the token that
// the service's own UtilRepository.CreateToken makes, with the service's settings, for the user given as
//   --UserName anna --EnterpriseSUID 5 --WagesSUID 7 --EmployeeNumber 00012 [--ID 1] [--FullName ..] [--Email ..]
using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using QuataVik.Enterpise.Service.DAL;
using QuataVik.Enterpise.Service.Model;

namespace SignInStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var user = new User { FullName = "", Email = "", EmployeeNumber = "", WagesSUID = -1 };
            new ConfigurationBuilder().AddCommandLine(args).Build().Bind(user);
            var settings = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
                .Build();
            Console.WriteLine(new UtilRepository(null).CreateToken(user, settings));
        }
    }
}
