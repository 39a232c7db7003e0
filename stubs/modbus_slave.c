/* Stand-in for a Modbus slave device (a PLC or drive), for SharpExModule's Modbus RTU and TCP
 * masters. libmodbus does the protocol work; this program lays out the four tables, 100 of each,
 * and serves them as slave 1:
 *   modbus-slave tcp PORT      on TCP at 127.0.0.1:PORT
 *   modbus-slave rtu DEVICE    as RTU at 9600 8N1 on the serial device (e.g. one end of a pty pair)
 * Coils and holding registers start at 0 and keep what the master writes. Discrete input i is on
 * when i is a multiple of 3; input register i holds 1000 + i. */
#include <errno.h>
#include <modbus.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/select.h>
#include <sys/socket.h>
#include <unistd.h>

#define TABLE_SIZE 100

int main(int argc, char **argv)
{
    if (argc != 3 || (strcmp(argv[1], "tcp") && strcmp(argv[1], "rtu"))) {
        fprintf(stderr, "usage: %s tcp PORT | rtu DEVICE\n", argv[0]);
        return 2;
    }
    modbus_mapping_t *map = modbus_mapping_new(TABLE_SIZE, TABLE_SIZE, TABLE_SIZE, TABLE_SIZE);
    for (int i = 0; i < TABLE_SIZE; i++) {
        map->tab_input_bits[i] = i % 3 == 0;
        map->tab_input_registers[i] = 1000 + i;
    }
    uint8_t query[MODBUS_MAX_ADU_LENGTH];
    int tcp = strcmp(argv[1], "tcp") == 0;
    modbus_t *ctx = tcp ? modbus_new_tcp("127.0.0.1", atoi(argv[2])) : modbus_new_rtu(argv[2], 9600, 'N', 8, 1);
    if (!ctx || !map) {
        fprintf(stderr, "modbus-slave: %s\n", modbus_strerror(errno));
        return 1;
    }
    modbus_set_slave(ctx, 1);

    if (!tcp) {
        if (modbus_connect(ctx) == -1) {
            fprintf(stderr, "modbus-slave: %s: %s\n", argv[2], modbus_strerror(errno));
            return 1;
        }
        for (;;) {
            int rc = modbus_receive(ctx, query);
            if (rc > 0)
                modbus_reply(ctx, query, rc, map);
        }
    }

    int server = modbus_tcp_listen(ctx, 8);
    if (server == -1) {
        fprintf(stderr, "modbus-slave: port %s: %s\n", argv[2], modbus_strerror(errno));
        return 1;
    }
    fd_set clients;
    FD_ZERO(&clients);
    FD_SET(server, &clients);
    int highest = server;
    for (;;) {
        fd_set ready = clients;
        if (select(highest + 1, &ready, NULL, NULL, NULL) == -1)
            return 1;
        for (int fd = 0; fd <= highest; fd++) {
            if (!FD_ISSET(fd, &ready))
                continue;
            if (fd == server) {
                int client = accept(server, NULL, NULL);
                if (client >= 0) {
                    FD_SET(client, &clients);
                    if (client > highest) highest = client;
                }
                continue;
            }
            modbus_set_socket(ctx, fd);
            int rc = modbus_receive(ctx, query);
            if (rc > 0) {
                modbus_reply(ctx, query, rc, map);
            } else if (rc == -1) {
                close(fd);
                FD_CLR(fd, &clients);
            }
        }
    }
}
