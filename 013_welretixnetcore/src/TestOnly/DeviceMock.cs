/*
 * Builds a BasicInfo test object without contacting a device. It reads text from fixed files on
 * the F: drive and from small inline tables, runs each through the matching BasicInfo parser, and
 * attaches apps, interfaces, users and logged-in users to the base record, which is parsed last
 * with the current UTC time. A missing file makes ReadAllText throw out of the method.
 * GetServicesModels parses a services listing from another fixed file the same way.
 */
using welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;
using System;
using System.Collections.Generic;
using System.IO;
using welreTix.netcore;
using Microsoft.Extensions.Logging;
namespace welreTix.netcore.TestOnly
{
    public class DeviceMock
    {

        public static BasicInfo MockDevice()
        {
            GlobalData.logger.LogError("test1 ");
            var b1s = System.IO.File.ReadAllText(@"F:\test2.txt");
            var appstatus = BasicInfo.TransformApps(b1s);
            var b2s = System.IO.File.ReadAllText(@"F:\test1.txt");
            var advancedAdapters = BasicInfo.TransformInterfaces(b2s);
            string userlistString = "name |id |groups       |permission\n-----+---+-------------+----------\nadmin|627|administrator|ADMIN\n";
            var users = BasicInfo.TransformUsers(userlistString);
            string currentUserString = "service|who  |ip            |since\n-------+-----+--------------+-----\nsshd   |admin|192.168.178.25|2023-06-01 15:12:22\n";
            var currentUsers = BasicInfo.TransformLoggedUsers(currentUserString);
            var b3s = System.IO.File.ReadAllText(@"F:\test4.txt");
            var basic = BasicInfo.TransformBasicData(b3s, DateTime.UtcNow, "Securepoint");
            
            basic.Users = users;
            basic.CurrentUsers = currentUsers;
            basic.Adapters = advancedAdapters;
            basic.AppsStatus = appstatus;
            return basic;



        }

       

        public static List<ServicesModel> GetServicesModels()
        {
            var s1 = File.ReadAllText(@"F:\text12.txt");

            return  BasicInfo.Transformservices(s1);
        }

    }
}
