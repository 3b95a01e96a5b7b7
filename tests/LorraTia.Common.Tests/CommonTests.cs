/*
 * Exercises the shared helpers one at a time: conversion of filter text to SQL, the paired encrypt
 * and decrypt routines, quick tokens made after a salt is stored, timestamp writing and reading,
 * page counting and the file logger. Each fact stands alone, with two exceptions. The token test
 * leaves a setting in the shared settings store. The logger test changes static logger switches
 * and puts them back in its finally block.
 */
using System;
using System.IO;
using LorraTia.Common;
using LorraTia.Common.Models;
using Xunit;

namespace LorraTia.Common.Tests
{
    public class CommonTests
    {
        [Fact]
        public void XsqlFilterBecomesPostgresWhereText()
        {
            // .and. becomes AND, == becomes =, != becomes <>, alias->field becomes upper-case
            // ALIAS.FIELD, and double-quoted strings become single-quoted.
            string sql = xSQLUtilities.ConvertXsqlToSql("law3->status == \"OPEN\" .and. law3->type != \"X\"");
            Assert.Equal("LAW3.STATUS='OPEN' AND LAW3.TYPE<>'X'", sql);
            // .T. and .F. become TRUE and FALSE, a single = stays =, and .or. becomes OR.
            Assert.Equal("MATTERS.ACTIVE=TRUE OR MATTERS.CLOSED=FALSE", xSQLUtilities.ConvertXsqlToSql("matters->active = .T. .or. matters->closed = .F."));
            // Calls such as FILE(...) cannot be translated, so the result starts with INVALID
            // instead of being SQL.
            Assert.StartsWith("INVALID", xSQLUtilities.ConvertXsqlToSql("FILE(\"x\") .and. lisdir(a)"));
            // CTOD('...') reduces to the quoted date itself, and the condition after the call is
            // still converted.
            Assert.Equal("LAW3.OPENED>='1994-05-22' AND LAW3.STATUS='OPEN'", xSQLUtilities.ConvertXsqlToSql("law3->opened >= CTOD('1994-05-22') .and. law3->status == \"OPEN\""));
        }

        [Fact]
        public void HBCryptPairsRoundTrip()
        {
            // The third argument is a code page number; decrypting needs the same key and the same
            // code page to get the text back.
            string secret = HBCrypt.HB_Crypt("Matter 42", "key", 1252);
            Assert.NotEqual("Matter 42", secret);
            Assert.Equal("Matter 42", HBCrypt.HB_Decrypt(secret, "key", 1252));

            string b64 = HBCrypt.HB_CryptBase64("conn=host", "obs");
            Assert.Equal("conn=host", HBCrypt.HB_DecryptBase64(b64, "obs"));
            Assert.Equal("conn=host", HBCrypt.HB_DecryptHex(HBCrypt.HB_CryptHex("conn=host", "obs"), "obs"));
            // Empty input gives empty output rather than an encoded empty value.
            Assert.Equal(string.Empty, HBCrypt.HB_CryptBase64("", "obs"));
        }

        [Fact]
        public void QuickTokenCarriesItsItems()
        {
            // The salt is put in the shared settings store before any token is made, and it stays
            // there for later tests.
            AppSettingsStore.Instance.AddSetting("salt", "quick-salt");
            var tq = new TokenQuick();
            string token = tq.CreateQuickToken(new[] { "user1", "company7" }, DateTime.Now.AddMinutes(5), "|");
            // No + or / appear, so the token can be used in a URL without escaping.
            Assert.DoesNotContain("+", token);
            Assert.DoesNotContain("/", token);
            Assert.True(tq.ReadQuickToken(token, '|', out string[] items).Success);
            // Reading returns one more item than was given: the two items come back followed by an
            // empty string.
            Assert.Equal(new[] { "user1", "company7", "" }, items);
        }

        [Fact]
        public void TimestampsReadBackInTheStyleTheyWereWritten()
        {
            var when = new DateTime(2026, 12, 13, 9, 30, 5);
            // Each writer pairs with a style on the reader. The default style reads the S2M form,
            // and the last line shows it also reads a seconds timestamp. Style 2 keeps
            // milliseconds, so the 123 ms survive. Style 3 reads seconds.
            Assert.Equal(when, DateUtils.ConvertCurrentTimestampToDate(DateUtils.GetTimestampS2M(when)));
            Assert.Equal(when.AddMilliseconds(123), DateUtils.ConvertCurrentTimestampToDate(DateUtils.GetTimestampMS(when.AddMilliseconds(123)), 2));
            Assert.Equal(when, DateUtils.ConvertCurrentTimestampToDate(DateUtils.GetTimestampSec(when), 3));
            Assert.Equal(when, DateUtils.ConvertCurrentTimestampToDate(DateUtils.GetTimestampSec(when)));
        }

        [Fact]
        public void PageCountRoundsUp()
        {
            // Page count is the record count divided by the page size, rounded up: 21 records at
            // 10 a page gives 3, and exactly 20 gives 2.
            var paging = new Paging { recordsPerPage = 10, totalRecordCount = 21 };
            Assert.Equal(3, paging.totalPageCount);
            paging.totalRecordCount = 20;
            Assert.Equal(2, paging.totalPageCount);
            // A page size of zero is not divided by; it counts as a single page.
            Assert.Equal(1, new Paging { recordsPerPage = 0, totalRecordCount = 5 }.totalPageCount);
        }

        [Fact]
        public void LoggerWritesByLevelAndObeysDisableLogging()
        {
            // The log file name is static, so it is pointed at a unique temp file and the test
            // reads only its own lines.
            Logger.LogFileName = Path.Combine(Path.GetTempPath(), "lt-common-" + Guid.NewGuid() + ".txt");
            try
            {
                Logger log = Logger.Instance;
                // Info is below the logger's level and is dropped. Error is written with the user
                // name in brackets.
                log.Log(new LogValue { message = "below the logger", logLevelOfMsg = LogLevel.Info });
                log.Log(new LogValue { message = "an error", logLevelOfMsg = LogLevel.Error, username = "tester" });
                // ForceLogging lets a Debug message through; with no user name set, the line shows
                // [unknown].
                Logger.DisableLogging = "ForceLogging";
                log.Log(new LogValue { message = "forced debug", logLevelOfMsg = LogLevel.Debug });
                // NoLog silences everything, even FATAL.
                Logger.DisableLogging = "NoLog";
                log.Log(new LogValue { message = "silenced", logLevelOfMsg = LogLevel.FATAL });

                string text = File.ReadAllText(Logger.LogFileName);
                Assert.DoesNotContain("below the logger", text);
                Assert.Contains(" ERROR [tester] an error", text);
                Assert.Contains(" DEBUG [unknown] forced debug", text);
                Assert.DoesNotContain("silenced", text);
            }
            finally
            {
                // The static switch is put back and the temp file removed even when an assertion
                // fails.
                Logger.DisableLogging = "";
                File.Delete(Logger.LogFileName);
            }
        }
    }
}
