/*
 * Sends a server request as a background SMS to a given provider number and reports the outcome as
 * a user-facing message string, which is empty on success. It first checks SMS permission and asks
 * for it if needed. It then builds an SMSRequest from the ServerRequest and app preferences,
 * stores it through DataStore, and only then sends its serialized text. When the TesteSMS
 * preference is true, the text is written to debug output instead of being sent.
 */
using System;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Messaging;
using Xamarin.Forms;
using MasterAppLib.Models;
using MasterApp.Model;
using MasterApp.Data;
using System.Diagnostics;
using MasterAppLib.Model;
using Xamarin.Essentials;

namespace MasterApp.Services
{
    public static class SMSServices
    {
        public static async Task<string> SendRequest(ServerRequest request, string numeroProvedorSMS)
        {
            try
            {
                // A status other than Granted triggers one permission request, and its answer
                // replaces the checked status.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<SmsPermission>();
                if (status != PermissionStatus.Granted)
                    status = await CrossPermissions.Current.RequestPermissionAsync<SmsPermission>();

                // Unknown is accepted along with Granted, so a send is still attempted when the
                // platform reports no definite status.
                if (status == PermissionStatus.Granted || status == PermissionStatus.Unknown)
                {
                    var smsMessenger = CrossMessaging.Current.SmsMessenger;
                    if (smsMessenger.CanSendSmsInBackground)
                    {                        
                        SMSRequest smsRequest = new SMSRequest();
                        smsRequest.ServerRequestId = request.Id;
                        smsRequest.SentDate = DateTime.Now;
                        smsRequest.NumeroProvedorSMS = numeroProvedorSMS;
                        smsRequest.Date = request.Date;
                        smsRequest.ObjectId = request.ObjectId ;
                        smsRequest.AppID = Preferences.Get("AppID", null, App.SHARED_NAME);
                        smsRequest.AppVersion = int.Parse(AppInfo.BuildString);
                        smsRequest.GPSLatitude = 0;
                        smsRequest.GPSLongitude = 0;
                        smsRequest.Command = request.Command;
                        smsRequest.Data = request.Data;
                        smsRequest.ModoTeste = bool.Parse(Preferences.Get("ModoTeste", null, App.SHARED_NAME));
                        // The record is saved before sending. If sending throws, it is removed
                        // again below, so no stored record remains for an SMS that did not go out.
                        DataStore.AddSMSRequest(smsRequest);
                        
                        string mensagem = smsRequest.Serialize();
                        try
                        {
                            bool podeEscreverSMS = bool.Parse(Preferences.Get("TesteSMS", null, App.SHARED_NAME));
                            if (!podeEscreverSMS)
                            {
                                smsMessenger.SendSmsInBackground(smsRequest.NumeroProvedorSMS, mensagem);
                            }
                            else
                            {
                                Debug.WriteLine("----------------- SMS ENVIADO ---------------------");
                                Debug.WriteLine( smsRequest.NumeroProvedorSMS);
                                Debug.WriteLine( mensagem);
                                Debug.WriteLine("---------------------------------------------------");
                            }
                        }
                        catch
                        {
                            DataStore.DeleteSMSRequest(smsRequest.Id);
                            return "O envio do SMS falhou.";
                        }
                    }
                    else
                    {
                        return "Não é permitido o envio de SMS em background.";
                    }
                    // The empty string is the success signal that callers test with
                    // string.IsNullOrEmpty.
                    return "";
                }
                else
                {
                    return "Dê à App permissão para enviar SMS.";
                }
            }
            catch(Exception)
            {
                return "Erro não reconhecido";
            }
        }
    }
}
